using System;
using System.Net.Sockets;
using System.ServiceModel;
using System.Threading;
using LorlaVan.Client.RemoteInkProxy;
using Xunit;

namespace LorlaVan.Client.RemoteInkProxy.Tests
{
    public class ShutdownTests
    {
        [Fact]
        public void ShutdownLetsStartServiceReturn()
        {
            TestEnvironment.Prepare();
            var service = new Thread(() => new RemoteInkProxyService().StartService());
            service.IsBackground = true;
            service.Start();

            bool called = false;
            for (DateTime end = DateTime.UtcNow.AddSeconds(20); !called && DateTime.UtcNow < end; )
            {
                try
                {
                    ServiceChannel.OpenShutdown().Shutdown();
                    called = true;
                }
                catch (Exception e) when (e is CommunicationException || e is SocketException)
                {
                    Thread.Sleep(200);
                }
            }

            Assert.True(called);
            Assert.True(service.Join(TimeSpan.FromSeconds(20)));
        }
    }
}
