// What Mono's WCF needs to reach the proxy service through the client's configured endpoints
// (app.config); .NET needs none of it.
using System;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Configuration;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;

// Mono looks up an endpoint's contract name as a type: first by that full name in each loaded
// assembly, and failing that by scanning the assembly's types, which throws on the client library's
// WPF types. These empty contracts, loaded before the library, answer the first look-up.
namespace ProxyServiceReference
{
    [ServiceContract]
    internal interface IRemoteInkProxy
    {
    }
}

namespace ShutdownServiceReference
{
    [ServiceContract]
    internal interface IShutdown
    {
    }
}

namespace RemoteInkClient.Tests
{
    /// <summary>
    /// Mono's duplex client hands a reply to the waiting call only if its action is one of the
    /// contract's output messages, so the declared faults are added as such; otherwise a fault
    /// never arrives and the call times out.
    /// </summary>
    public class MonoFaultReplies : BehaviorExtensionElement, IEndpointBehavior
    {
        public override Type BehaviorType
        {
            get { return typeof(MonoFaultReplies); }
        }

        protected override object CreateBehavior()
        {
            return new MonoFaultReplies();
        }

        public void ApplyClientBehavior(ServiceEndpoint endpoint, ClientRuntime clientRuntime)
        {
            foreach (OperationDescription operation in endpoint.Contract.Operations)
            {
                foreach (FaultDescription fault in operation.Faults)
                {
                    if (!operation.Messages.Any(m => m.Action == fault.Action))
                    {
                        operation.Messages.Add(new MessageDescription(fault.Action, MessageDirection.Output));
                    }
                }
            }
        }

        public void AddBindingParameters(ServiceEndpoint endpoint, BindingParameterCollection bindingParameters)
        {
        }

        public void ApplyDispatchBehavior(ServiceEndpoint endpoint, EndpointDispatcher endpointDispatcher)
        {
        }

        public void Validate(ServiceEndpoint endpoint)
        {
        }
    }
}
