/*
 * Hosts the proxy's WCF services through a Ninject self-host bootstrapper and keeps the calling
 * thread blocked until a shutdown signal arrives. StartService first calls
 * RemoteInkProxyHelpers.ShutdownSideBySideLync, then starts hosts for LyncRemoteInkProxy and
 * ShutdownService, waits on RemoteInkProxyHelpers.DisposalEvent and finally disposes the
 * bootstrapper. ShutdownService answers a remote Shutdown call by setting an injected
 * ManualResetEvent from a background thread.
 */
using Ninject;
using Ninject.Extensions.Wcf;
using Ninject.Extensions.Wcf.SelfHost;
using Ninject.Web.Common.SelfHost;
using LorlaVan.Shared.Logging;
using System;
using System.Threading;

namespace LorlaVan.Client.RemoteInkProxy
{
    public class RemoteInkProxyService : IDisposable
    {
        NinjectSelfHostBootstrapper hostBootstrapper;
        bool disposed = false;

        public void StartService()
        {
            Logger.Instance.Log("Starting remote ink proxy service");

            try
            {
                RemoteInkProxyHelpers.ShutdownSideBySideLync();

                hostBootstrapper = new NinjectSelfHostBootstrapper(CreateKernel,
                    NinjectWcfConfiguration.Create<LyncRemoteInkProxy, NinjectServiceSelfHostFactory>(),
                    NinjectWcfConfiguration.Create<ShutdownService, NinjectServiceSelfHostFactory>());
                hostBootstrapper.Start();

                Logger.Instance.Log("Remote Ink proxy service started", MessageSeverity.Informational);
            }
            catch (Exception e)
            {
                hostBootstrapper = null;
                Logger.Instance.Log("Remote Ink proxy service failed to start: ", e, MessageSeverity.Error);
                // On failure the method returns without waiting or disposing, so the caller
                // continues immediately.
                return;
            }

            // Blocks here until the event is set; Dispose runs only after that.
            RemoteInkProxyHelpers.DisposalEvent.WaitOne();
            Dispose();
        }

        ~RemoteInkProxyService()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Logger.Instance.Log("Remote Ink proxy service starts disposing");
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The disposed flag makes repeated calls harmless; the bootstrapper is disposed only on
        /// the explicit path, never from the finalizer, but the log is flushed in both.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                disposed = true;
                if (disposing && hostBootstrapper != null)
                {
                    hostBootstrapper.Dispose();
                    hostBootstrapper = null;
                }

                Logger.Instance.FlushLog();
            }
        }

        private static StandardKernel CreateKernel()
        {
            var kernel = new StandardKernel();
            kernel.Load(new RemoteInkProxyNinjectModule());

            // ConversationMonitor is resolved once while the kernel is built; the returned
            // instance is not kept here.
            kernel.Get<ConversationMonitor>();

            return kernel;
        }
    }

    class ShutdownService : IShutdown
    {
        private ManualResetEvent _disposalEvent;
        private object _lock;

        public ShutdownService(ManualResetEvent disposalEvent, [Named("oplock")] object oplock)
        {
            _disposalEvent = disposalEvent;
            _lock = oplock;
        }

        /// <summary>
        /// Returns to the WCF caller at once; the new thread waits for the shared "oplock" lock,
        /// and holding it through the one-second sleep keeps other code that locks the same object
        /// waiting until the event is set.
        /// </summary>
        public void Shutdown()
        {
            Logger.Instance.Log("Shutdown request received from C4L WCF client");
            Thread thread = new Thread(() =>
                {
                    lock (_lock)
                    {
                        Thread.Sleep(1000);  // Sleep a second to ensure that previous operations had a chance to complete
                        _disposalEvent.Set();
                    }
                });
            thread.Start();
        }
    }
}
