// What Mono's WCF needs for a duplex client to receive faults; .NET needs none of it. Used by the
// proxy service's and the client library's tests.
using System;
using System.Linq;
using System.ServiceModel.Channels;
using System.ServiceModel.Configuration;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;

namespace LorlaVan.Tests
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
