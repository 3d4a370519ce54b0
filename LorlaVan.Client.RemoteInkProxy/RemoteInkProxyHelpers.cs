using System;
using System.Diagnostics;
using System.Linq;
using System.Management;
using System.Timers;
using System.Threading;
using Microsoft.Lync.Model;
using Microsoft.Lync.Model.Conversation;
using LorlaVan.Shared.Logging;

namespace LorlaVan.Client.RemoteInkProxy
{
    /// <summary>
    /// Runs static helpers shared by the proxy.
    /// </summary>
    public static class RemoteInkProxyHelpers
    {
        /// <summary>
        /// Gets the Disposal event.
        /// </summary>
        public static ManualResetEvent DisposalEvent { get { return _disposalEvent; } }
        
        /// <summary>
        /// The manual reset event used to block the Lync thread when shutting down the sidebyside process;
        /// </summary>
        private static ManualResetEvent _disposalEvent = new ManualResetEvent(false);

        /// <summary>
        /// Helper to gracefully terminate side-by-side Lync processes
        /// </summary>
        public static void ShutdownSideBySideLync()
        {
            Logger.Instance.Log("Looking for running side-by-side Lync processes to terminate");

            try
            {
                // use "LIKE" instead of "=" in the query to catch different versions of lync
                // "lync.exe", "lync32.exe" and "lync64.exe".  Use all compares to avoid null exception.
                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT CommandLine, ProcessId FROM Win32_Process WHERE Name LIKE '%lync%'"))
                {
                    // The WMI query matches any process name containing "lync", and only processes
                    // started with -SideBySide are killed.
                    foreach (var obj in searcher.Get())
                    {
                        if (obj["CommandLine"] != null && obj["CommandLine"].ToString().Contains("-SideBySide"))
                        {
                            // A process can exit between the query and this call, in which case
                            // GetProcessById throws and the catch below ends the whole scan.
                            int processId = Convert.ToInt32(obj["ProcessId"]);
                            Logger.Instance.Log(string.Format("Terminating side-by-side Lync process with PID: {0}", processId));

                            using (Process process = Process.GetProcessById(processId))
                            {
                                // Kill is not a graceful exit, so the process gets no chance to
                                // clean up.
                                process.Kill();

                                // Wait for the process to exit for up to 3 seconds.
                                if (!process.WaitForExit(3000))
                                {
                                    // Success is optional, log if it fails.
                                    Logger.Instance.Log(string.Format(
                                        "Side-by-side Lync process with PID {0} failed to terminate within 3 seconds.", processId), 
                                        MessageSeverity.Informational);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // This SBS cleanup is purely on the best effort basis.
                Logger.Instance.Log("Exception thrown in ShutdownSideBySideLync", ex, MessageSeverity.Informational);
            }
        }

        /// <summary>
        /// Helper function to check if an object is null.  Throws an exception if the object is null.
        /// </summary>
        public static void CheckArgumentNull(object obj)
        {
            // The thrown exception names no parameter, so the caller's log is the only clue to
            // which argument was null.
            if (obj == null)
            {
                throw new ArgumentNullException();
            }
        }
    }

}
