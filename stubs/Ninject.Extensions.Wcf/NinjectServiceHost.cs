// Stand-in for Ninject's WCF self-hosting packages: a ServiceHost whose service instances the kernel
// builds during dispatch (so OperationContext.Current is set and constructor injection applies)
// and releases when WCF is done with them. Endpoints come from the configuration file.
using System;
using System.Collections.ObjectModel;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;

namespace Ninject.Extensions.Wcf
{
    public class NinjectServiceHost : ServiceHost
    {
        public NinjectServiceHost(IKernel kernel, Type serviceType)
            : base(serviceType)
        {
            Description.Behaviors.Add(new KernelInstanceBehavior(kernel, serviceType));
        }

        private class KernelInstanceBehavior : IServiceBehavior, IInstanceProvider
        {
            private readonly IKernel _kernel;
            private readonly Type _serviceType;

            public KernelInstanceBehavior(IKernel kernel, Type serviceType)
            {
                _kernel = kernel;
                _serviceType = serviceType;
            }

            public void AddBindingParameters(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase, Collection<ServiceEndpoint> endpoints, BindingParameterCollection bindingParameters)
            {
            }

            public void ApplyDispatchBehavior(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase)
            {
                foreach (ChannelDispatcherBase channelDispatcherBase in serviceHostBase.ChannelDispatchers)
                {
                    var channelDispatcher = channelDispatcherBase as ChannelDispatcher;
                    if (channelDispatcher != null)
                    {
                        foreach (EndpointDispatcher endpointDispatcher in channelDispatcher.Endpoints)
                        {
                            endpointDispatcher.DispatchRuntime.InstanceProvider = this;
                        }
                    }
                }
            }

            public void Validate(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase)
            {
            }

            public object GetInstance(InstanceContext instanceContext)
            {
                return _kernel.Get(_serviceType);
            }

            public object GetInstance(InstanceContext instanceContext, Message message)
            {
                return GetInstance(instanceContext);
            }

            public void ReleaseInstance(InstanceContext instanceContext, object instance)
            {
                _kernel.Release(instance);
            }
        }
    }
}
