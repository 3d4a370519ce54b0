// Stand-in for Ninject's WCF self-hosting packages: makes the host for one service type. The host
// is resolved from the kernel as ServiceHost, so the kernel's binding picks its class.
using System;
using System.ServiceModel;
using Ninject.Parameters;

namespace Ninject.Extensions.Wcf
{
    public class NinjectServiceSelfHostFactory
    {
        public virtual ServiceHost CreateServiceHost(IKernel kernel, Type serviceType)
        {
            return kernel.Get<ServiceHost>(new ConstructorArgument("serviceType", serviceType));
        }
    }
}
