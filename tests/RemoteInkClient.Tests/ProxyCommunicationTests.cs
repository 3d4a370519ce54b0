using System;
using System.Drawing;
using System.Net.Sockets;
using System.Threading;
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
                ShutDownProxy();
            }
        }

        [Fact]
        public async Task RecoveryThatThrowsStillLetsLaterStatesBeRecorded()
        {
            Registry.CurrentUser.CreateSubKey(@"Software\Microsoft\Office\15.0\Lync").Dispose();
            var proxy = new ProxyCommunication();
            try
            {
                Assert.True(proxy.InitializeInkEndPoint("conference-2", "sip:host@localhost", ClientType.SRS, null));
                Assert.Throws<OutOfLicensesException>(() => proxy.TrySubscribeHost(true, null));

                // Recovering from a forced sign-out replays the last state, the refused host
                // subscription, so the ink bot refuses it again.
                Assert.Throws<OutOfLicensesException>(() => proxy.OnForcedSignOut());

                // Initializing again is now the state to restore: the next recovery only signs in.
                Assert.True(proxy.InitializeInkEndPoint("conference-2", "sip:host@localhost", ClientType.SRS, null));
                proxy.OnForcedSignOut();
            }
            finally
            {
                // As above, closing the duplex session does not complete on Mono.
                Task disposal = Task.Run(() => proxy.Dispose());
                await Task.WhenAny(disposal, Task.Delay(TimeSpan.FromSeconds(2)));
                ShutDownProxy();
            }
        }

        /// <summary>
        /// Ends the proxy and waits (at most 10 seconds) until its port is free, so that the next
        /// test's proxy can listen on it.
        /// </summary>
        private static void ShutDownProxy()
        {
            new ShutdownClient("NamedPipeBindingProxyShutdownEndpoint").Shutdown();
            for (int i = 0; i < 100; i++)
            {
                try
                {
                    new TcpClient("localhost", 8391).Close();
                }
                catch (SocketException)
                {
                    return;
                }
                Thread.Sleep(100);
            }
        }
    }
}
