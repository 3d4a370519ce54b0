/*
 * Restarts the local RemoteInkProxyService process. If any process with that name is running, each
 * one is killed and waited on for up to 3 seconds. A new instance is then launched hidden, with no
 * window or error dialog. Shutdown failures are only logged, so the launch is attempted in any
 * case. An exception from Process.Start is not caught and reaches the caller.
 */
using System;
using System.Diagnostics;
using LorlaVan.Shared.Logging;

namespace LorlaVan.Client.RemoteInkClient
{
    public static class ProxyStartupHelper
    {
        /// <summary>
        /// GetProcessesByName expects the name without ".exe"; the file name adds the extension for
        /// launching.
        /// </summary>
        private const string ProxyProcessFriendlyName = "RemoteInkProxyService";
        private const string ProxyProcessFileName = ProxyProcessFriendlyName + ".exe";

        public static void RestartRemoteInkProxyService()
        {
            if (IsRemoteInkProxyRunning())
            {
                ShutdownProxyService();
            }
            StartProxyProcess();
        }

        public static bool IsRemoteInkProxyRunning()
        {
            // Matches by name only, so any process called RemoteInkProxyService counts, whatever
            // path it was started from.
            return Process.GetProcessesByName(ProxyProcessFriendlyName).Length > 0;
        }

        private static void ShutdownProxyService()
        {
            Logger.Instance.Log("Looking for running proxy service processes to terminate");
            try
            {
                foreach (Process proxyProcess in Process.GetProcessesByName(ProxyProcessFriendlyName))
                {
                    Logger.Instance.Log(
                        string.Format("Terminating remote ink proxy service with PID: {0}", proxyProcess.Id));
                    try
                    {
                        proxyProcess.Kill();
                        // A timeout only logs a warning; the loop moves on and the restart still
                        // goes ahead.
                        if (!proxyProcess.WaitForExit(3000))
                        {
                            Logger.Instance.Log(
                                string.Format("Remote ink proxy service with PID {0} failed to terminate within 3 seconds.", proxyProcess.Id),
                                MessageSeverity.Warning);
                        }
                    }
                    catch (Exception ex)
                    {
                        // For example, the process exited after it was listed; the rest are still
                        // terminated.
                        Logger.Instance.Log("Exception thrown in ShutdownProxyService", ex, MessageSeverity.Warning);
                    }
                    finally
                    {
                        // Every Process object returned by GetProcessesByName is disposed here,
                        // even when Kill throws.
                        proxyProcess.Dispose();
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception while listing the processes is logged as a warning, not rethrown,
                // so StartProxyProcess still runs.
                Logger.Instance.Log("Exception thrown in ShutdownProxyService", ex, MessageSeverity.Warning);
            }
        }

        private static void StartProxyProcess()
        {
            Logger.Instance.Log("Starting remote ink proxy service");
            // The proxy is started by its bare file name with UseShellExecute false, so it must be
            // findable without the shell; CreateNoWindow and Hidden keep any console out of sight.
            var startInfo = new ProcessStartInfo
            {
                CreateNoWindow = true,
                ErrorDialog = false,
                UseShellExecute = false,
                WindowStyle = ProcessWindowStyle.Hidden,
                FileName = ProxyProcessFileName
            };
            // The returned Process is disposed at once, which releases only the handle; the
            // started process keeps running.
            using (Process.Start(startInfo))
            {
            }
        }
    }
}
