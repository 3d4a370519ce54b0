// Stand-in for the pen and board software's SDK (LorlaVan.Client.InteropSBSDK): a client's link
// to the board. While a window is attached, SBSDKFacade holds it; the stand-in raises no pen events.
using System;

namespace LorlaVan.Client.InteropSBSDK
{
    public class SBSDKEvents : IDisposable
    {
        public delegate void XYDownHandler(DrawingTool tool, int x, int y);

        public delegate void XYHandler(int x, int y);

        public delegate void ToolChangeHandler(DrawingTool tool);

        public event XYDownHandler OnXYDown;

        public event XYHandler OnXYUp;

        public event XYHandler OnXYMove;

        public event ToolChangeHandler OnToolChange;

        private bool initialized;
        private bool disposed;

        public bool TryInit()
        {
            initialized = !disposed;
            return initialized;
        }

        public bool IsSBSDKLoaded()
        {
            return initialized && !disposed && SBSDKFacade.Instance.IsSBSDKLoaded();
        }

        /// <summary>
        /// Starts the pen events for the target window; the overlay window is where they are drawn.
        /// </summary>
        public bool AttachWindow(IntPtr target, IntPtr overlay, bool attach)
        {
            if (!IsSBSDKLoaded())
            {
                return false;
            }
            SBSDKFacade.Instance.Attach(this);
            return true;
        }

        /// <summary>False when no window was attached.</summary>
        public bool DetachWindow()
        {
            return SBSDKFacade.Instance.Detach(this);
        }

        public void Dispose()
        {
            SBSDKFacade.Instance.Detach(this);
            disposed = true;
        }
    }
}
