/*
 * Tracks where a Lync conversation's sharing stage sits on screen and tells subscribers when the
 * overlay rectangle may have moved. TryInitialize finds the conversation window and attaches
 * window location monitors and a conversation property handler, each of which only signals a
 * LyncMonitorThread. That thread's OnUpdate runs NotifyRectangleChanged, which recomputes the
 * rectangle and raises OnOverlayWindowLocationChanged. Geometry members re-locate the stage
 * through GetStageWindows on each call, so they follow the live window tree. Virtual members hold
 * the Win32 client-rectangle calculations that a subclass may replace.
 */
using System;
using System.Drawing;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Media;
using Microsoft.Lync.Model;
using Microsoft.Lync.Model.Conversation;
using Microsoft.Lync.Model.Extensibility;
using LorlaVan.Shared.InteropWin32;
using LorlaVan.Shared.Logging;

namespace LorlaVan.Client.RemoteInkClient
{
    class LyncOverlayController : IOverlayController, IDisposable
    {
        private Conversation Conversation;
        /// <summary>
        /// Handle of the conversation window obtained from Lync automation; IntPtr.Zero before
        /// TryInitialize and after Dispose.
        /// </summary>
        protected IntPtr WindowHandle;
        WindowLocationMonitor LyncConvWindowMonitor;
        WindowLocationMonitor LyncConvWindowChildMonitor;
        /// <summary>
        /// Created lazily by CalculateOverlayRectangle once the stage exists, not by TryInitialize.
        /// </summary>
        protected WindowLocationMonitor LyncInnerUIWindowMonitor;

        LyncMonitorThread lyncMonitorThread;

        protected IWindowInterop WinInterop;
        /// <summary>
        /// Last rectangle logged, kept so the log records only changes.
        /// </summary>
        protected System.Drawing.Rectangle previousRectangle;

        public LyncOverlayController(Conversation conversation)
        {
            Conversation = conversation;
            WinInterop = new WindowInterop();
        }

        ~LyncOverlayController()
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
        /// Unhooks each handler before disposing its source. The monitor thread field is cleared
        /// before disposal so later InvalidateLocationChange calls skip it. This also releases
        /// whatever a TryInitialize that returned false had already set up.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            // If disposing equals true, dispose all managed
            // and unmanaged resources.
            if (disposing == true)
            {
                LyncMonitorThread lt = lyncMonitorThread;
                lyncMonitorThread = null;
                if (lt != null)
                {
                    lt.OnUpdate -= NotifyRectangleChanged;
                    lt.Dispose();
                    lt = null;
                }

                if (LyncConvWindowMonitor != null)
                {
                    LyncConvWindowMonitor.OnLocationChanged -= ConversationWindowLocationChanged;
                    LyncConvWindowMonitor.Dispose();
                    LyncConvWindowMonitor = null;
                }

                if (LyncConvWindowChildMonitor != null)
                {
                    LyncConvWindowChildMonitor.OnLocationChanged -= ConversationWindowLocationChanged;
                    LyncConvWindowChildMonitor.Dispose();
                    LyncConvWindowChildMonitor = null;
                }

                if (LyncInnerUIWindowMonitor != null)
                {
                    LyncInnerUIWindowMonitor.OnLocationChanged -= ConversationWindowLocationChanged;
                    LyncInnerUIWindowMonitor.Dispose();
                    LyncInnerUIWindowMonitor = null;
                }

                if (Conversation != null)
                {
                    Conversation.PropertyChanged -= PropertyChanged;
                    Conversation = null;
                }

                WindowHandle = IntPtr.Zero;
            }
        }

        /// <summary>
        /// Fails when there is no conversation or the monitors already exist. The monitor thread is
        /// started and subscribed before the window lookup, so if the handle is zero, false is
        /// returned with those left for Dispose to release. The child-window monitor is optional.
        /// </summary>
        public bool TryInitialize()
        {
            if (Conversation == null)
            {
                return false;
            }

            if (LyncConvWindowMonitor != null)
            {
                return false;
            }

            if (LyncConvWindowChildMonitor != null)
            {
                return false;
            }

            lyncMonitorThread = new LyncMonitorThread();
            if (!lyncMonitorThread.TryInitialize("LorlaVan Lync Overlay Controller Thread"))
            {
                return false;
            }
            lyncMonitorThread.OnUpdate += NotifyRectangleChanged;

            Conversation.PropertyChanged += PropertyChanged;
            // Lync automation resolves the conversation to its window, and that handle is the root
            // for every stage lookup.
            ConversationWindow element = LyncClient.GetAutomation().GetConversationWindow(Conversation);
            WindowHandle = element.Handle;

            if (WindowHandle == IntPtr.Zero)
            {
                return false;
            }

            LyncConvWindowMonitor = new WindowLocationMonitor(WindowHandle);
            LyncConvWindowMonitor.OnLocationChanged += ConversationWindowLocationChanged;

            IntPtr childWindow = WindowUtils.FindChildWindowFromParent(WindowHandle, "NetUINativeHWNDHost");
            if (childWindow != IntPtr.Zero)
            {
                LyncConvWindowChildMonitor = new WindowLocationMonitor(childWindow);
                LyncConvWindowChildMonitor.OnLocationChanged += ConversationWindowLocationChanged;
            }

            // Signals once so an initial rectangle is computed without waiting for a move.
            InvalidateLocationChange();

            return true;
        }

        private void PropertyChanged(object source, ConversationPropertyChangedEventArgs data)
        {
            InvalidateLocationChange();
        }

        protected void ConversationWindowLocationChanged()
        {
            InvalidateLocationChange();
        }

        /// <summary>
        /// Every change source funnels here. It only wakes the monitor thread, so the recomputation
        /// runs on that thread rather than on the caller's.
        /// </summary>
        void InvalidateLocationChange()
        {
            if (lyncMonitorThread != null)
            {
                lyncMonitorThread.Set();
            }
        }

        internal static bool IsStageVisible(IntPtr conversationWindowHandle)
        {
            IntPtr uiWindow;
            IntPtr outerWindow;

            return GetStageWindows(conversationWindowHandle, out uiWindow, out outerWindow);
        }


        /// <summary>
        /// Succeeds only when the conversation window has both an OPContainerClass and a
        /// UIMainClass child and the UI window has four ancestors in a row; outerWindow is the
        /// fourth. On failure the out values may be partly filled, so callers must check the
        /// result.
        /// </summary>
        protected static bool GetStageWindows(IntPtr conversationWindowHandle, out IntPtr uiWindow, out IntPtr outerWindow)
        {
            uiWindow = IntPtr.Zero;
            outerWindow = IntPtr.Zero;

            // The stage window only exists when there are remote participants sharing content
            IntPtr opContainerWindow = WindowUtils.FindChildWindowFromParent(conversationWindowHandle, "OPContainerClass");
            if (opContainerWindow == IntPtr.Zero)
            {
                return false;
            }

            uiWindow = WindowUtils.FindChildWindowFromParent(conversationWindowHandle, "UIMainClass");
            if (uiWindow == IntPtr.Zero)
            {
                return false;
            }

            IWindowInterop winInterop = new WindowInterop();
            outerWindow = winInterop.GetParent(uiWindow);
            if (outerWindow == IntPtr.Zero)
            {
                return false;
            }

            outerWindow = winInterop.GetParent(outerWindow); // "MediaViewClass"
            if (outerWindow == IntPtr.Zero)
            {
                return false;
            }

            outerWindow = winInterop.GetParent(outerWindow); // "VideoMainClass"
            if (outerWindow == IntPtr.Zero)
            {
                return false;
            }

            outerWindow = winInterop.GetParent(outerWindow); // "MediaViewHostContainerClass"
            if (outerWindow == IntPtr.Zero)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Win32 version: takes the outer window's client rectangle, trims scrollbars read from the
        /// UI window's style, and offsets it by the outer window's client origin in screen space.
        /// Returns null without the stage windows or when GetClientRect fails.
        /// </summary>
        virtual protected System.Drawing.Rectangle? CalculateOverlayRectangle()
        {
            IntPtr uiWindow, outerWindow;

            if (!GetStageWindows(WindowHandle, out uiWindow, out outerWindow))
            {
                return null;
            }

            if (LyncInnerUIWindowMonitor == null)
            {
                LyncInnerUIWindowMonitor = new WindowLocationMonitor(uiWindow);
                LyncInnerUIWindowMonitor.OnLocationChanged += ConversationWindowLocationChanged;
            }

            RECT windowRect = new RECT();
            if (WinInterop.GetClientRect(outerWindow, ref windowRect))
            {
                POINT topLeft = new POINT
                {
                    x = 0,
                    y = 0
                };

                // Scrollbars are trimmed before the offset, so the size shrinks but the top-left
                // stays put.
                OffsetRectForScrollbars(uiWindow, ref windowRect);

                WinInterop.ClientToScreen(outerWindow, ref topLeft);

                // Example: a client rect of (0,0,800,600), an origin at screen (100,50) and a
                // 17-wide vertical scrollbar give a rectangle at (100,50) of size 783x600.
                System.Drawing.Rectangle result =
                    new System.Drawing.Rectangle(
                        windowRect.left + topLeft.x,
                        windowRect.top + topLeft.y,
                        windowRect.right - windowRect.left,
                        windowRect.bottom - windowRect.top);

                if (previousRectangle != result)
                {
                    Logger.Instance.Log(string.Format("CalculateOverlayRectangle: {0}", result), MessageSeverity.Informational);
                    previousRectangle = result;
                }

                return result;
            }

            return null;
        }

        /// <summary>
        /// Tests the WS_HSCROLL and WS_VSCROLL bits of the window style, examining only the low 32
        /// bits of the returned value.
        /// </summary>
        private void GetScrollbarVisibility(IntPtr window, out bool hsVisible, out bool vsVisible)
        {
            const long WS_HSCROLL = 0x00100000L;
            const long WS_VSCROLL = 0x00200000L;

            IntPtr windowStyle = WinInterop.GetWindowLong(window, WindowUtils.GWL_STYLE);
            Int32 style = windowStyle.ToInt32();

            hsVisible = ((style & WS_HSCROLL) != 0);
            vsVisible = ((style & WS_VSCROLL) != 0);
        }

        /// <summary>
        /// For each scrollbar the window's style shows, subtracts the system scrollbar size from
        /// the bottom or right edge.
        /// </summary>
        private void OffsetRectForScrollbars(IntPtr window, ref RECT rectangle)
        {
            // Subtract the width of the scroll bar in-case it is visible.
            bool showHorizontalScrollbar = false;
            bool showVerticalScrollbar = false;
            GetScrollbarVisibility(window, out showHorizontalScrollbar, out showVerticalScrollbar);

            if (showHorizontalScrollbar)
            {
                rectangle.bottom = rectangle.bottom - (int)SystemParameters.HorizontalScrollBarHeight;
            }

            if (showVerticalScrollbar)
            {
                rectangle.right = rectangle.right - (int)SystemParameters.VerticalScrollBarWidth;
            }
        }

        /// <summary>
        /// Copies the delegate into a local so a concurrent unsubscribe cannot leave it null
        /// between the check and the call. Skips the computation when nobody listens, and never
        /// forwards a null rectangle.
        /// </summary>
        void NotifyRectangleChanged()
        {
            OnOverlayWindowLocationChangedHandler handler = _OnOverlayWindowLocationChanged;
            if (handler == null)
            {
                return;
            }

            System.Drawing.Rectangle? rect = CalculateOverlayRectangle();

            if (!rect.HasValue)
            {
                return;
            }

            handler(rect);
        }

        /// <summary>
        /// Converts a window's client rectangle to screen coordinates, logging and returning null
        /// when either Win32 call fails.
        /// </summary>
        protected static System.Drawing.Rectangle? GetClientRectInScreenCoords(IntPtr uiWindow)
        {
            IWindowInterop winInterop = new WindowInterop();
            RECT uiRect = new RECT();
            System.Drawing.Rectangle? rect = null;

            if (winInterop.GetClientRect(uiWindow, ref uiRect))
            {
                POINT p = new POINT
                {
                    x = uiRect.left,
                    y = uiRect.top
                };

                if (winInterop.ClientToScreen(uiWindow, ref p))
                {
                    rect = new System.Drawing.Rectangle(
                        p.x,
                        p.y,
                        uiRect.right - uiRect.left,
                        uiRect.bottom - uiRect.top);
                }
                else
                {
                    Logger.Instance.Log(string.Format("Unable to convert Lync stage top-left ({0},{1}) to screen", p.x, p.y), MessageSeverity.Error);
                }
            }
            else
            {
                Logger.Instance.Log("Unable to get client rect for Lync stage", MessageSeverity.Error);
            }

            return rect;
        }


        OnOverlayWindowLocationChangedHandler _OnOverlayWindowLocationChanged;
        public event OnOverlayWindowLocationChangedHandler OnOverlayWindowLocationChanged
        {
            // Subscribing wakes the monitor thread so the rectangle is recomputed for the new
            // listener.
            add
            {
                _OnOverlayWindowLocationChanged += value;
                InvalidateLocationChange();
            }
            remove
            {
                _OnOverlayWindowLocationChanged -= value;
            }
        }

        /// <summary>
        /// Looks up the IHWindowClass child of the stage UI window on every read; IntPtr.Zero when
        /// the stage or that child is absent.
        /// </summary>
        public IntPtr TargetWindowHandle
        {
            get
            {
                IntPtr returnWindow = IntPtr.Zero;

                IntPtr uiWindow;
                IntPtr outerWindow;

                if (GetStageWindows(WindowHandle, out uiWindow, out outerWindow))
                {
                    returnWindow = WindowUtils.FindChildWindowFromParent(uiWindow, "IHWindowClass");
                }

                return returnWindow;
            }
        }

        /// <summary>
        /// Translates target-window client coordinates to overlay client coordinates by the
        /// difference of their screen origins; null if either conversion fails.
        /// </summary>
        virtual public System.Windows.Media.Matrix? TargetWindowToOverlayTransformation(IntPtr overlayWindowHandle)
        {
            System.Windows.Media.Matrix? result = null;

            // Lync2010 shares the entire screen as the "target" window, so just translate
            POINT targetWindowScreenOrigin;
            targetWindowScreenOrigin.x = 0;
            targetWindowScreenOrigin.y = 0;

            POINT overlayWindowScreenOrigin;
            overlayWindowScreenOrigin.x = 0;
            overlayWindowScreenOrigin.y = 0;

            if (WinInterop.ClientToScreen(TargetWindowHandle, ref targetWindowScreenOrigin) &&
                WinInterop.ClientToScreen(overlayWindowHandle, ref overlayWindowScreenOrigin))
            {
                System.Windows.Media.Matrix matrix = new System.Windows.Media.Matrix();

                matrix.Translate(
                    targetWindowScreenOrigin.x - overlayWindowScreenOrigin.x,
                    targetWindowScreenOrigin.y - overlayWindowScreenOrigin.y);

                result = matrix;
            }

            return result;
        }

        /// <summary>
        /// Scales the UI window's client area onto the host sharing bounds when no scrollbar shows,
        /// then offsets by the host origin; with scrollbars only the offset applies.
        /// </summary>
        virtual public System.Windows.Media.Matrix? TargetWindowToHostTransformation(System.Drawing.Rectangle hostSharingBounds)
        {
            System.Windows.Media.Matrix? result = null;

            IntPtr uiWindow;
            IntPtr outerWindow;

            if (GetStageWindows(WindowHandle, out uiWindow, out outerWindow))
            {
                RECT clientRect = new RECT();
                if (WinInterop.GetClientRect(uiWindow, ref clientRect))
                {
                    RECT originalClientRect = clientRect;
                    // The scrollbars are read from the inner UI window's style. Any change in the
                    // rect is taken to mean a scrollbar is shown.
                    OffsetRectForScrollbars(uiWindow, ref clientRect);

                    // Any trim by OffsetRectForScrollbars makes the rectangles differ, which is
                    // how scrollbar presence is detected here.
                    bool scrollBarsVisible = (clientRect != originalClientRect);

                    System.Windows.Media.Matrix matrix = new System.Windows.Media.Matrix();
                    if (!scrollBarsVisible)
                    {
                        // Uses right and bottom as width and height, relying on the client rect
                        // starting at (0,0). Example: a 960x540 client area mapped into a
                        // 1920x1080 host scales by 2 on each axis.
                        matrix.Scale((double)hostSharingBounds.Width / (double)clientRect.right, (double)hostSharingBounds.Height / (double)clientRect.bottom);
                    }

                    matrix.Translate(hostSharingBounds.X, hostSharingBounds.Y);
                    result = matrix;
                }
            }

            return result;
        }

        /// <summary>
        /// Queries Lync automation on every read.
        /// </summary>
        public bool IsFullScreen
        {
            get
            {
                ConversationWindow convWindowElement = LyncClient.GetAutomation().GetConversationWindow(Conversation);
                return convWindowElement.IsFullScreen;
            }
        }

        /// <summary>
        /// The conversation window's client area in screen coordinates, or null if it cannot be
        /// converted.
        /// </summary>
        public System.Drawing.Rectangle? OverlayContainerBounds
        {
            get
            {
                return GetClientRectInScreenCoords(WindowHandle);
            }
        }

        public Boolean IsIconic
        {
            get
            {
                return WinInterop.IsIconic(WindowHandle);
            }
        }

        /// <summary>
        /// The strip of the conversation client area below the stage UI window, at full client
        /// width, moved down past a horizontal scrollbar when one shows. Null when the stage or
        /// either rectangle is missing.
        /// </summary>
        virtual public System.Drawing.Rectangle? AreaUnderTarget
        {
            get
            {
                IntPtr uiWindow;
                IntPtr outerWindow;

                if (!GetStageWindows(WindowHandle, out uiWindow, out outerWindow))
                {
                    return null;
                }

                System.Drawing.Rectangle? uiRect = GetClientRectInScreenCoords(uiWindow);
                System.Drawing.Rectangle? convRect = GetClientRectInScreenCoords(WindowHandle);
                if (!uiRect.HasValue || !convRect.HasValue)
                {
                    return null;
                }

                bool horzScrollBarVisible, vertScrollBarVisible;
                GetScrollbarVisibility(uiWindow, out horzScrollBarVisible, out vertScrollBarVisible);

                double scrollbarHeight = 0;
                if (horzScrollBarVisible)
                {
                    scrollbarHeight = SystemParameters.HorizontalScrollBarHeight;
                }

                // Example: a conversation bottom of 900, a UI bottom of 820 and no horizontal
                // scrollbar give a strip starting at 820 with a height of 80.
                double areaUnderHeight = convRect.Value.Bottom - uiRect.Value.Bottom - scrollbarHeight;

                return new System.Drawing.Rectangle(
                    convRect.Value.Left,
                    (int)(uiRect.Value.Bottom + scrollbarHeight),
                    convRect.Value.Width,
                    (int)areaUnderHeight);
            }
        }
    }
}
