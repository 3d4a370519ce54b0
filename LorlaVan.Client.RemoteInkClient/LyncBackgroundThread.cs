/*
 * Runs a subclass's monitor loop on a named MTA background thread and gives it an auto-reset event
 * to sleep on. Other threads call Set to wake the loop, and Dispose raises shuttingDown, signals,
 * and waits for the thread to end. TryInitialize must run before WaitOne, because the event is
 * created there.
 */
using System;
using System.Threading;
using LorlaVan.Shared.Logging;

namespace LorlaVan.Client.RemoteInkClient
{
    abstract class LyncBackgroundThread : IDisposable
    {
        Thread backgroundThread;
        EventWaitHandle backgroundThreadSignal;

        /// <summary>
        /// The loop reads this after each wake. Dispose sets it before signalling so the woken loop
        /// sees it.
        /// </summary>
        protected bool shuttingDown;

        abstract protected void BackgroundThreadMonitorLoop();

        public virtual bool TryInitialize(string name)
        {
            backgroundThreadSignal = new AutoResetEvent(false);
            backgroundThread = new Thread(BackgroundThreadStart);
            backgroundThread.SetApartmentState(ApartmentState.MTA);
            backgroundThread.Name = name;
            backgroundThread.Start();

            // Started
            return true;
        }

        /// <summary>
        /// Does nothing before TryInitialize or after Dispose. Because the event is an
        /// AutoResetEvent, one Set releases a single wait and then resets.
        /// </summary>
        public void Set()
        {
            if (backgroundThreadSignal != null)
            {
                backgroundThreadSignal.Set();
            }
        }

        protected bool WaitOne()
        {
            return backgroundThreadSignal.WaitOne();
        }

        protected bool WaitOne(int millisecondsTimeout)
        {
            return backgroundThreadSignal.WaitOne(millisecondsTimeout);
        }

        /// <summary>
        /// Any exception escaping the loop ends this thread. It is logged, and the WPF application
        /// is shut down; Invoke blocks this thread until the dispatcher has run Shutdown.
        /// </summary>
        void BackgroundThreadStart()
        {
            try
            {
                BackgroundThreadMonitorLoop();
            }
            catch (Exception exception)
            {
                Logger.Instance.Log("Fatal error.  Remote ink cannot continue.", exception, MessageSeverity.Error);
                System.Windows.Application.Current.Dispatcher.Invoke(new Action(() => System.Windows.Application.Current.Shutdown()));
            }
        }

        ~LyncBackgroundThread()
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
        /// Only the disposing path stops the thread, and finalization releases nothing. It waits
        /// through up to two 5-second joins, signalling again before the second. It then drops the
        /// thread and event even if the thread is still running.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            // If disposing equals true, dispose all managed
            // and unmanaged resources.
            if (disposing == true)
            {
                if (backgroundThread != null)
                {
                    shuttingDown = true;
                    Set();
                    if (!backgroundThread.Join(5 * 1000))
                    {
                        Logger.Instance.Log("Timeout when disposing background thread", MessageSeverity.Warning);
                        Set();
                        if (!backgroundThread.Join(5 * 1000))
                        {
                            Logger.Instance.Log("Second timeout when disposing background thread", MessageSeverity.Error);
                        }
                    }
                    backgroundThread = null;

                    backgroundThreadSignal.Dispose();
                    backgroundThreadSignal = null;
                }
            }
        }
    }
}
