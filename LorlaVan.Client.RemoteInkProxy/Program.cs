using LorlaVan.Shared.Logging;
using LorlaVan.Shared.InteropWin32;
using System;

namespace LorlaVan.Client.RemoteInkProxy
{
    class Program
    {
        static void Main(string[] args)
        {
            // The logger starts at Debug so it can be used while reading the configured
            // threshold, which itself may log parse warnings.
            Logger.Instance.Init(MessageSeverity.Debug, new EventLogSystem(Config.LogSource));
            Logger.Instance.SetThreshold(Config.LogLevel);

            Logger.Instance.Log("Proxy service Started");

            // We must attempt to register restart support so that our processes will restart after an AnyCPU upgrade.
            try
            {
                Logger.Instance.Log("Trying to register RemoteInkProxyService with restart manager");
                // Only EntryPointNotFoundException is caught, for systems without the restart API;
                // other failures end startup.
                RestartManagerInterop.RegisterApplicationRestart();
            }
            catch (EntryPointNotFoundException e)
            {
                Logger.Instance.Log("Unable to register for application restart", e, MessageSeverity.Warning);
            }

            // Signalling the disposal event on exit lets StartService leave its wait and release
            // the hosts.
            AppDomain.CurrentDomain.ProcessExit += new EventHandler(Application_Exit);

            var service = new RemoteInkProxyService();
            service.StartService();
        }

        private static void Application_Exit(Object sender, EventArgs e)
        {
            Logger.Instance.Log("Remote Ink Proxy Service Exiting", MessageSeverity.Informational);
            try
            {
                RemoteInkProxyHelpers.DisposalEvent.Set();
            }
            catch (ObjectDisposedException) { }
            Logger.Instance.FlushLog();
        }
    }
}
