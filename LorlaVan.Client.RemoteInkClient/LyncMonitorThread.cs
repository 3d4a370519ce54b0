/*
 * Background thread that raises OnUpdate in bursts after it is woken. Set starts up to 10 passes
 * spaced 250 ms apart, about 2.5 seconds. The periodic timer fires every 5 seconds and wakes the
 * thread for a single pass. Set stops the timer while a burst runs, and the loop restarts it when
 * the burst drains, as long as the timer is still enabled. TryInitialize must succeed before
 * SetPeriodCheckTimerEnabled is called, since the timer is created there. An invalid or empty Lync
 * capability set ends the thread.
 */
using System;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Timers;
using System.Windows;
using LorlaVan.Shared.ClientMessaging;
using LorlaVan.Shared.Logging;
using Timer = System.Timers.Timer;
using Microsoft.Lync.Model;

namespace LorlaVan.Client.RemoteInkClient
{
    //Thread used to wake up the monitor periodically
    internal class LyncMonitorThread : LyncBackgroundThread
    {
        private const int CHECK_INTERVAL_MS = 250;
        private const int CHECK_MAX_COUNT = 10;
        private const double PERIODIC_CHECK_INTERVAL_MS = 5000;
        
        public delegate void OnUpdateHandler();
        public event OnUpdateHandler OnUpdate;
        
        private bool isRunning=true;
        private int countDown;
        private Timer periodicCheckTimer;

        public void Set()
        {
            if (periodicCheckTimer != null && periodicCheckTimer.Enabled)
            {
                // This stops a timer tick from cutting the burst down to one pass by overwriting
                // countDown.
                periodicCheckTimer.Stop();
            }

            // Each Set restarts a full burst of 10 passes, even in the middle of one.
            countDown = CHECK_MAX_COUNT;
            base.Set();
        }

        public override bool TryInitialize(string name)
        {
            bool result = base.TryInitialize(name);
            if (result)
            {
                // The timer is created stopped. It starts through SetPeriodCheckTimerEnabled or
                // after the first wake, because isRunning starts true.
                periodicCheckTimer = new Timer(PERIODIC_CHECK_INTERVAL_MS);
                periodicCheckTimer.Elapsed += periodicCheckTimer_Elapsed;
                periodicCheckTimer.AutoReset = true;
            }
            return result;
        }

        public void SetPeriodCheckTimerEnabled(bool enabled)
        {
            Logger.Instance.Log(string.Format("LyncMonitorThread::SetPeriodCheckTimerEnabled: {0}", enabled));

            isRunning = enabled;
            // The precondition is that TryInitialize has succeeded, because the timer only exists
            // from then on.
            periodicCheckTimer.Enabled = enabled;
            if (!enabled)
            {
                // With a zero count, the next decrement in the loop goes negative and the burst
                // ends after its current pass.
                countDown = 0;
            }
        }

        private void periodicCheckTimer_Elapsed(Object sender, ElapsedEventArgs args)
        {
            // AutoReset keeps the timer firing, and each tick asks for exactly one pass.
            countDown = 1;

            base.Set();
        }

        protected override void BackgroundThreadMonitorLoop()
        {
            while (!shuttingDown)
            {
                // This blocks until Set or a timer tick signals the base.
                WaitOne();

                try
                {
                    // The decrement is atomic, so a count that Set or the periodic timer writes
                    // meanwhile is kept. countDown finishes at -1 when the loop runs out; Set and
                    // the periodic timer always overwrite it before the next pass.
                    while (Interlocked.Decrement(ref countDown) >= 0)
                    {
                        // The sleep comes before each pass, so the first OnUpdate arrives 250 ms
                        // after the wake.
                        Thread.Sleep(CHECK_INTERVAL_MS);

                        if (shuttingDown)
                        {
                            break;
                        }

                        if (OnUpdate != null)
                        {
                            // Handlers run on this background thread, not on the UI thread.
                            OnUpdate();
                        }
                        
                        //If the Lync state is invalid, stop the thread
                        //because on a cold start, Lync won't ever change the state.
                        var cap = LyncClient.GetClient(false).Capabilities;
                        if (cap == LyncClientCapabilityTypes.Invalid ||
                            cap == LyncClientCapabilityTypes.None)
                        {
                            Logger.Instance.Log("Invalid Lync state in LyncMonitorThread.  Exiting thread.", MessageSeverity.Error);
                            shuttingDown = true;
                            break;
                        }
                    }
                }
                catch (Exception e)
                {
                    // Any failure ends the current burst; the loop then waits for the next wake.
                    Logger.Instance.Log("Unexpected exception in BackgroundThreadMonitorLoop", e, MessageSeverity.Error);
                }
                finally
                {
                    // The timer is restarted only if it is stopped and has not been disabled, so
                    // SetPeriodCheckTimerEnabled(false) survives the burst.
                    if (periodicCheckTimer !=null && !periodicCheckTimer.Enabled && isRunning)
                    {
                        periodicCheckTimer.Start();
                    }
                }
            }
        }
    }
}
