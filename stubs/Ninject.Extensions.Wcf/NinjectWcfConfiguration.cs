// Stand-in for Ninject's WCF self-hosting packages: one service type to host, with the factory that
// makes its host.
using System;
using System.ServiceModel;
using Ninject.Extensions.Wcf;

namespace Ninject.Extensions.Wcf.SelfHost
{
    public class NinjectWcfConfiguration
    {
        private readonly Type _serviceType;
        private readonly NinjectServiceSelfHostFactory _factory;

        private NinjectWcfConfiguration(Type serviceType, NinjectServiceSelfHostFactory factory)
        {
            _serviceType = serviceType;
            _factory = factory;
        }

        /// <summary>
        /// The service's endpoints come from the configuration file.
        /// </summary>
        public static NinjectWcfConfiguration Create<TService, TFactory>()
            where TFactory : NinjectServiceSelfHostFactory, new()
        {
            return new NinjectWcfConfiguration(typeof(TService), new TFactory());
        }

        internal ServiceHost CreateServiceHost(IKernel kernel)
        {
            return _factory.CreateServiceHost(kernel, _serviceType);
        }
    }
}
