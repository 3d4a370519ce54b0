/*
 * Starts the client by setting up logging, registering with the OS for automatic restart,
 * restarting the remote ink proxy service and then creating the single LyncRemoteInkProvider kept
 * in one field. Failures during restart registration or the proxy restart are only logged, but a
 * provider that fails TryInitialize is disposed and the application shuts down. Every exit path
 * goes through DisposeLyncRemoteInkProvider, which tolerates repeated calls because it clears the
 * field.
 */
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
        private LyncRemoteInkProvider lyncRemoteInkProvider;

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            // The logger is created at Debug with an event-log sink and only then narrowed by
            // Config.LogLevel, so the init must come before any Log call below.
            Logger.Instance.Init(MessageSeverity.Debug, new EventLogSystem(Config.LogSource));
            Logger.Instance.SetThreshold(Config.LogLevel);
            Logger.Instance.Log("Client Started");
            // ProcessExit also calls Application_Exit, so disposal may run twice;
            // DisposeLyncRemoteInkProvider nulls the provider so the second call only logs.
            AppDomain.CurrentDomain.ProcessExit += new System.EventHandler(Application_Exit);

            try
            {
                // Only a missing entry point is caught here; any other exception ends startup
                // before the proxy restart and InitLyncRemoteInkProvider.
                RestartManagerInterop.RegisterApplicationRestart(null, RestartManagerInterop.RestartFlags.None);
            }
            catch (System.EntryPointNotFoundException ex)
            {
                Logger.Instance.Log("Unable to register for application restart", ex, MessageSeverity.Error);
            }

            try
            {
                // Any exception from the proxy restart is only logged, so
                // InitLyncRemoteInkProvider still runs when the proxy could not be started.
                ProxyStartupHelper.RestartRemoteInkProxyService();
            }
            catch (System.Exception ex)
            {
                Logger.Instance.Log("Exception while starting proxy service", ex, MessageSeverity.Error);
            }

            InitLyncRemoteInkProvider();
        }

        private void Application_Exit(object sender, System.EventArgs e)
        {
            Logger.Instance.Log("Exiting");
            DisposeLyncRemoteInkProvider();
        }

        /// <summary>
        /// Builds the provider only while the field is null. On a failed TryInitialize it disposes
        /// the partly built provider before requesting Shutdown, which leaves the field null when
        /// the exit handlers call DisposeLyncRemoteInkProvider again.
        /// </summary>
        private void InitLyncRemoteInkProvider()
        {
            if (lyncRemoteInkProvider == null)
            {
                Logger.Instance.Log("Initializing LyncRemoteInkProvider for Lync 2013");
                lyncRemoteInkProvider = new LyncRemoteInkProvider();
                if (!lyncRemoteInkProvider.TryInitialize())
                {
                    Logger.Instance.Log("Can't initialize LyncRemoteInkProvider!", MessageSeverity.Error);
                    DisposeLyncRemoteInkProvider();
                    this.Shutdown();
                    return;
                }
            }
            else
            {
                Logger.Instance.Log("Already initialized.");
            }

        }

        private void DisposeLyncRemoteInkProvider()
        {
            if (lyncRemoteInkProvider != null)
            {
                Logger.Instance.Log("Disposing LyncRemoteInkProvider.");
                lyncRemoteInkProvider.Dispose();
                // Clearing the field makes later calls no-ops and lets InitLyncRemoteInkProvider
                // build a fresh provider.
                lyncRemoteInkProvider = null;
            }
            else
            {
                Logger.Instance.Log("Already disposed.");
            }

        }
    }


}
