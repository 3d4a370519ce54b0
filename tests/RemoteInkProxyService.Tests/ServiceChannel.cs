using System;
using System.Configuration;
using System.ServiceModel;
using System.ServiceModel.Configuration;
using System.ServiceModel.Description;
using System.Threading;
using LorlaVan.Client.RemoteInkProxy;
using LorlaVan.Shared.Logging;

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
            // Mono's duplex client hands a reply to the waiting call only if its action is one of
            // the contract's output messages; the declared faults are listed as such so that they
            // reach the caller as FaultException<T>.
            foreach (OperationDescription operation in factory.Endpoint.Contract.Operations)
            {
                foreach (FaultDescription fault in operation.Faults)
                {
                    operation.Messages.Add(new MessageDescription(fault.Action, MessageDirection.Output));
                }
            }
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
            return new EndpointAddress(services.Services[serviceType.FullName].Endpoints[0].Address);
        }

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
