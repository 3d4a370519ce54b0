// Stand-in for Ninject's WCF self-hosting packages: builds the kernel once, opens one host per
// configuration on Start (failures propagate), and on Dispose closes the hosts, then disposes the
// kernel.
using System;
using System.Collections.Generic;
using System.ServiceModel;
using Ninject.Extensions.Wcf.SelfHost;

namespace Ninject.Web.Common.SelfHost
{
    public class NinjectSelfHostBootstrapper : IDisposable
    {
        private readonly Func<IKernel> _createKernel;
        private readonly NinjectWcfConfiguration[] _configurations;
        private readonly List<ServiceHost> _hosts = new List<ServiceHost>();
        private IKernel _kernel;

        public NinjectSelfHostBootstrapper(Func<IKernel> createKernel, params NinjectWcfConfiguration[] configurations)
        {
            _createKernel = createKernel;
            _configurations = configurations;
        }

        public void Start()
        {
            _kernel = _createKernel();
            foreach (NinjectWcfConfiguration configuration in _configurations)
            {
                ServiceHost host = configuration.CreateServiceHost(_kernel);
                _hosts.Add(host);
                host.Open();
            }
        }

        public void Dispose()
        {
            foreach (ServiceHost host in _hosts)
            {
                try
                {
                    host.Close();
                }
                catch (Exception)
                {
                    host.Abort();
                }
            }
            _hosts.Clear();

            if (_kernel != null)
            {
                _kernel.Dispose();
                _kernel = null;
            }
        }
    }
}
