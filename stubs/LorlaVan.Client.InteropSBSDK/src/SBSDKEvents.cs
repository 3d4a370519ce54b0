// Stand-in for the pen and board software's SDK (LorlaVan.Client.InteropSBSDK): a client's link
// to the board. While a window is attached it receives the pen events raised on SBSDKFacade.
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

        internal void RaiseXYDown(DrawingTool tool, int x, int y)
        {
            XYDownHandler handler = OnXYDown;
            if (handler != null)
            {
                handler(tool, x, y);
            }
        }

        internal void RaiseXYMove(int x, int y)
        {
            XYHandler handler = OnXYMove;
            if (handler != null)
            {
                handler(x, y);
            }
        }

        internal void RaiseXYUp(int x, int y)
        {
            XYHandler handler = OnXYUp;
            if (handler != null)
            {
                handler(x, y);
            }
        }

        internal void RaiseToolChange(DrawingTool tool)
        {
            ToolChangeHandler handler = OnToolChange;
            if (handler != null)
            {
                handler(tool);
            }
        }
    }
}
