/*
 * Keeps a LyncConversationManager alive on a background thread for as long as the provider lives.
 * The manager is rebuilt whenever the Lync client signs out, reports an unusable state, or throws
 * a client exception. TryInitialize starts that thread. Dispose stops it and then sends Shutdown
 * through the service client configured as NamedPipeBindingProxyShutdownEndpoint.
 */
using System;
using System.Net.NetworkInformation;
using System.Threading;
using System.Windows;
using Microsoft.Lync.Model;
using Microsoft.Lync.Model.Conversation;
using LorlaVan.Shared.Logging;
using LorlaVan.Shared.InteropWin32;
using RemoteInkClient.ShutdownServiceReference;

namespace LorlaVan.Client.RemoteInkClient
{
    public class LyncRemoteInkProvider : IDisposable
    {
        class LyncConversationManagerThread : LyncBackgroundThread
        {
            protected override void BackgroundThreadMonitorLoop()
            {
                // Each pass builds a fresh manager and disposes it on exit, so any break out of
                // the inner wait rebuilds everything unless shutting down.
                while (!shuttingDown)
                {
                    using (LyncConversationManager lyncConversationManager = new LyncConversationManager())
                    {
                        // Retry delays double and are capped: 1, 2, 4, 8 and 16 seconds, then 30
                        // seconds for each later attempt.
                        int retrySleepStep = 1;
                        while (!lyncConversationManager.TryInitialize() && !shuttingDown)
                        {
                            Logger.Instance.Log("Unable to initialize LyncConversationManager.  Sleeping for " + retrySleepStep + " seconds.", MessageSeverity.Informational);
                            Thread.Sleep(retrySleepStep * 1000);
                            retrySleepStep *= 2;
                            if (retrySleepStep > 30)
                            {
                                retrySleepStep = 30;
                            }
                            Logger.Instance.Log("Retrying to initialize LyncConversationManager.", MessageSeverity.Informational);
                        }

                        try
                        {
                            // Removes the handler a client exception left attached on the last pass.
                            LyncClient.GetClient(false).StateChanged -= StateChanged;
                            LyncClient.GetClient(false).StateChanged += StateChanged;

                            bool event_set = false;
                            // Wakes every 30 seconds to poll the client's capabilities. A signal
                            // from StateChanged or Dispose ends the wait, while Invalid or None
                            // capabilities break out to reset.
                            while (!(event_set = WaitOne(30 * 1000)))
                            {
                                if ((LyncClient.GetClient(false).Capabilities == LyncClientCapabilityTypes.Invalid) ||
                                    (LyncClient.GetClient(false).Capabilities == LyncClientCapabilityTypes.None))
                                {
                                    Logger.Instance.Log("Invalid Lync state.  Resetting.", MessageSeverity.Informational);
                                    break;
                                }
                            }

                            if (event_set)
                            {
                                // Someone signaled the event; perhaps need to stop
                                Console.WriteLine("");
                            }

                            LyncClient.GetClient(false).StateChanged -= StateChanged;
                        }
                        catch (LyncClientException e)
                        {
                            // A client exception is logged, and the outer loop then rebuilds the
                            // manager.
                            Logger.Instance.Log("Client exception.  Resetting.", e, MessageSeverity.Informational);
                        }
                    }
                }
            }

            /// <summary>
            /// Only SigningOut wakes the loop; other states are just logged.
            /// </summary>
            void StateChanged(object sender, ClientStateChangedEventArgs e)
            {
                Logger.Instance.Log("StateChanged: " + e.NewState, MessageSeverity.Informational);

                if (e.NewState == ClientState.SigningOut)
                {
                    Set();
                }
            }
        }

        LyncConversationManagerThread lyncConversationManagerThread;
        private bool disposed;

        public bool TryInitialize()
        {
            lyncConversationManagerThread = new LyncConversationManagerThread();
            if (!lyncConversationManagerThread.TryInitialize("LorlaVan Lync Manager Thread"))
            {
                return false;
            }

            return true;
        }

        ~LyncRemoteInkProvider()
        {
            // Do not re-create Dispose clean-up code here.
            // Calling Dispose(false) is optimal in terms of
            // readability and maintainability.
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);

            // Take yourself off the Finalization queue
            // to prevent finalization code for this object
            // from executing a second time.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The disposed flag makes this run once. The thread is stopped only when disposing, but
        /// the shutdown request is sent on both paths, including finalization. Any failure is
        /// logged and not rethrown.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                disposed = true;

                // If disposing equals true, dispose all managed
                // and unmanaged resources.
                if (disposing == true)
                {
                    if (lyncConversationManagerThread != null)
                    {
                        lyncConversationManagerThread.Dispose();
                        lyncConversationManagerThread = null;
                    }
                }                
                
                try
                {
                    ShutdownClient shutdownClient = new ShutdownClient("NamedPipeBindingProxyShutdownEndpoint");
                    try
                    {
                        shutdownClient.Shutdown();
                    }
                    finally
                    {
                        // Aborted rather than closed: the proxy is ending and may not answer a close.
                        shutdownClient.Abort();
                    }
                }
                catch (Exception e)
                {
                    Logger.Instance.Log("Unable to send shutdown message to proxy.", e, MessageSeverity.Error);
                }
            }
        }
    }
}
