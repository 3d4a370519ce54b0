using System;
using System.Drawing;
using System.Threading.Tasks;
using LorlaVan.Client.RemoteInkClient;
using Microsoft.Win32;
using RemoteInkClient.ShutdownServiceReference;
using Smart.ConnectorForLync.Shared;
using Xunit;

namespace RemoteInkClient.Tests
{
    public class ProxyCommunicationTests
    {
        [Fact]
        public async Task HostThatTheProxyCannotLicenseGetsOutOfLicensesException()
        {
            // The proxy service hands out its chat client only where the chat client is installed.
            Registry.CurrentUser.CreateSubKey(@"Software\Microsoft\Office\15.0\Lync").Dispose();
            // The proxy link starts RemoteInkProxyService.exe, which the build puts next to the
            // tests; its endpoints and the ink bot's address come from app.config.
            var host = new ConferenceHost(new Rectangle(0, 0, 800, 600));
            try
            {
                // Signing in through the proxy succeeds; the ink bot then refuses the host a licence.
                Assert.Throws<OutOfLicensesException>(
                    () => host.TryInitialize("conference-1", "sip:host@localhost", ClientType.SRS, null));

                // Closing the duplex session does not complete on Mono (it waits out the close
                // timeout), so the host unsubscribes and closes in the background.
                Task disposal = Task.Run(() => host.Dispose());
                await Task.WhenAny(disposal, Task.Delay(TimeSpan.FromSeconds(2)));
            }
            finally
            {
                new ShutdownClient("NamedPipeBindingProxyShutdownEndpoint").Shutdown();
            }
        }
    }
}
