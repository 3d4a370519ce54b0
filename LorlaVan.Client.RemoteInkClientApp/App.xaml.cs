using System;
using System.Windows;
using System.Windows.Resources;
using LorlaVan.Shared.Logging;
using LorlaVan.Shared.InteropWin32;
using LorlaVan.Client.RemoteInkClient;


namespace LorlaVan.Client.RemoteInkClientApp
{
    internal partial class App : Application
    {
        private LyncRemoteInkProvider LRIP;

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            Logger.Instance.Init(MessageSeverity.Debug, new EventLogSystem(Config.LogSource));
            Logger.Instance.SetThreshold(Config.LogLevel);
            Logger.Instance.Log("Client Started");
            // ProcessExit also calls Application_Exit, so disposal may run twice; DisposeLCM nulls
            // the provider so the second call only logs.
            AppDomain.CurrentDomain.ProcessExit += new System.EventHandler(Application_Exit);

            try
            {
                // Only a missing entry point is caught here; any other exception ends startup
                // before the proxy restart and InitLRIP.
                RestartManagerInterop.RegisterApplicationRestart(null, RestartManagerInterop.RestartFlags.None);
            }
            catch (System.EntryPointNotFoundException ex)
            {
                Logger.Instance.Log("Unable to register for application restart", ex, MessageSeverity.Error);
            }

            try
            {
                // A failed proxy restart is logged but does not stop startup, so the ink provider
                // is still tried.
                ProxyStartupHelper.RestartRemoteInkProxyService();
            }
            catch (System.Exception ex)
            {
                Logger.Instance.Log("Exception while starting proxy service", ex, MessageSeverity.Error);
            }

            InitLRIP();
        }

        private void Application_Exit(object sender, System.EventArgs e)
        {
            Logger.Instance.Log("Exiting");
            DisposeLCM();
        }

        private void InitLRIP()
        {
            if (LRIP == null)
            {
                Logger.Instance.Log("Initializing LyncRemoteInkProvider for Lync 2013");
                LRIP = new LyncRemoteInkProvider();
                // If initialization fails, the half-built provider is disposed before shutdown so
                // nothing is left holding it.
                if (!LRIP.TryInitialize())
                {
                    Logger.Instance.Log("Can't initialize LyncRemoteInkProvider!", MessageSeverity.Error);
                    DisposeLCM();
                    this.Shutdown();
                    return;
                }
            }
            else
            {
                Logger.Instance.Log("Already initialized.");
            }

        }

        private void DisposeLCM()
        {
            if (LRIP != null)
            {
                Logger.Instance.Log("Disposing LyncRemoteInkProvider.");
                LRIP.Dispose();
                // Clearing the field makes later calls no-ops and lets InitLRIP build a fresh
                // provider.
                LRIP = null;
            }
            else
            {
                Logger.Instance.Log("Already disposed.");
            }

        }
    }


}
