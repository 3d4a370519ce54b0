using System;
using System.Threading;

namespace LorlaVan.Shared.InteropWin32
{
    /// <summary>
    /// Watches one window and raises OnLocationChanged, on a thread-pool thread, whenever its
    /// screen rectangle (position or size) differs from the last one seen. The rectangle is
    /// polled, so the watcher needs no message loop on the thread that creates it.
    /// </summary>
    public class WindowLocationMonitor : IDisposable
    {
        private const int POLL_INTERVAL_MS = 100;

        private readonly IntPtr hwnd;
        private readonly object sync = new object();
        private Timer timer;
        private RECT lastRect;

        public event Action OnLocationChanged;

        public WindowLocationMonitor(IntPtr hwnd)
        {
            this.hwnd = hwnd;
            NativeMethods.GetWindowRect(hwnd, out lastRect);
            timer = new Timer(Poll, null, POLL_INTERVAL_MS, POLL_INTERVAL_MS);
        }

        private void Poll(object state)
        {
            RECT rect;
            lock (sync)
            {
                // A window that is gone (or a call that fails) counts as unchanged.
                if (timer == null || !NativeMethods.GetWindowRect(hwnd, out rect) || rect == lastRect)
                {
                    return;
                }
                lastRect = rect;
            }

            Action handler = OnLocationChanged;
            if (handler != null)
            {
                handler();
            }
        }

        public void Dispose()
        {
            lock (sync)
            {
                if (timer != null)
                {
                    timer.Dispose();
                    timer = null;
                }
            }
        }
    }
}
