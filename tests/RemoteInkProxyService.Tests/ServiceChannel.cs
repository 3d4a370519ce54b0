/*
 * Builds client channels to the running proxy service over net.tcp without security. Each address
 * comes from the first endpoint configured for the service type in app.config's
 * system.serviceModel/services section. OpenProxy makes a duplex channel whose Callback records
 * forced sign-outs in an event that tests can wait on. OpenShutdown makes a plain channel to the
 * shutdown service. Neither method opens the channel; that happens on first use or through
 * ICommunicationObject.Open.
 */
using System;
using System.Configuration;
using System.ServiceModel;
using System.ServiceModel.Configuration;
using System.Threading;
using LorlaVan.Client.RemoteInkProxy;
using LorlaVan.Shared.Logging;
using LorlaVan.Tests;

namespace LorlaVan.Client.RemoteInkProxy.Tests
{
    /// <summary>
    /// Client side of the service as the client app reaches it: the configured addresses, net.tcp
    /// without security, a duplex channel with a callback.
    /// </summary>
    internal static class ServiceChannel
    {
        public static IRemoteInkProxy OpenProxy(Callback callback)
        {
            var factory = new DuplexChannelFactory<IRemoteInkProxy>(new InstanceContext(callback),
                new NetTcpBinding(SecurityMode.None), ConfiguredAddress(typeof(LyncRemoteInkProxy)));
            // So that the declared faults reach the caller under Mono as FaultException<T>.
            factory.Endpoint.Behaviors.Add(new MonoFaultReplies());
            return factory.CreateChannel();
        }

        public static IShutdown OpenShutdown()
        {
            var factory = new ChannelFactory<IShutdown>(new NetTcpBinding(SecurityMode.None), ConfiguredAddress(typeof(ShutdownService)));
            return factory.CreateChannel();
        }

        private static EndpointAddress ConfiguredAddress(Type serviceType)
        {
            var services = (ServicesSection)ConfigurationManager.GetSection("system.serviceModel/services");
            // Looks up the service entry by its full type name and takes the address of its first
            // endpoint.
            return new EndpointAddress(services.Services[serviceType.FullName].Endpoints[0].Address);
        }

        /// <summary>
        /// Without a synchronization context and with multiple concurrency, callbacks run on WCF
        /// threads while a test thread waits on ForcedSignOut.
        /// </summary>
        [CallbackBehavior(UseSynchronizationContext = false, ConcurrencyMode = ConcurrencyMode.Multiple)]
        internal class Callback : IRemoteInkProxyCallback
        {
            public readonly ManualResetEventSlim ForcedSignOut = new ManualResetEventSlim();

            public void OnMessage(string source, string message)
            {
            }

            public void OnLog(string message, MessageSeverity severity)
            {
            }

            public void OnForcedSignOut()
            {
                ForcedSignOut.Set();
            }
        }
    }
}
