/*
 * Specializes the Lync overlay controller for a stage that shows only part of the screen, locating
 * the overlay through UI Automation instead of Win32 client rectangles. Each public member first
 * resolves the stage windows with GetStageWindows, then climbs from the outer window to a
 * scrollable automation element. That element's bounding rectangle and scroll pattern drive the
 * results. CalculateOverlayRectangle yields a screen rectangle trimmed by any visible scrollbar,
 * and the transformation methods and AreaUnderTarget build on it. Automation calls that throw
 * InvalidOperationException or ElementNotAvailableException are caught and logged, and the member
 * then returns null.
 */
using System;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Media;
using LorlaVan.Shared.InteropWin32;
using LorlaVan.Shared.Logging;
using Microsoft.Lync.Model.Conversation;
using Microsoft.Lync.Model;
using System.Drawing;

namespace LorlaVan.Client.RemoteInkClient
{
    class Lync2013OverlayController : LyncOverlayController
    {
        public Lync2013OverlayController(Conversation conversation)
            : base(conversation)
        {
        }

        /// <summary>
        /// Builds a pure translation from the target window's client coordinates to the overlay
        /// rectangle's coordinates. Returns null when the overlay rectangle cannot be found or the
        /// target origin cannot be converted to screen space.
        /// </summary>
        public override System.Windows.Media.Matrix? TargetWindowToOverlayTransformation(IntPtr overlayWindowHandle)
        {
            System.Windows.Media.Matrix? result = null;

            // Lync2013 does not share the entire screen, so we need to take into account the location of Lync
            POINT targetWindowScreenOrigin = new POINT
            {
                x = 0,
                y = 0
            };
            POINT overlayWindowScreenOrigin = new POINT
            {
                x = 0,
                y = 0
            };

            System.Drawing.Rectangle? boundingRect = CalculateOverlayRectangle();
            if (boundingRect.HasValue)
            {
                // The overlay origin is the top-left of the automation-derived rectangle, which is
                // already in screen coordinates, so it needs no ClientToScreen call.
                overlayWindowScreenOrigin.x = boundingRect.Value.Left;
                overlayWindowScreenOrigin.y = boundingRect.Value.Top;

                // Converts the target window's client origin (0,0) to screen space in place;
                // TargetWindowHandle is looked up afresh on this read.
                if (WinInterop.ClientToScreen(TargetWindowHandle, ref targetWindowScreenOrigin))
                {
                    System.Windows.Media.Matrix matrix = new System.Windows.Media.Matrix();

                    // Example: a target client origin at screen (300,200) and an overlay rectangle
                    // at (250,150) give a translation of (50,50).
                    matrix.Translate(
                        targetWindowScreenOrigin.x - overlayWindowScreenOrigin.x,
                        targetWindowScreenOrigin.y - overlayWindowScreenOrigin.y);

                    result = matrix;
                }
            }

            return result;
        }

        /// <summary>
        /// Maps target-window coordinates into the host's sharing area: scale by host size over
        /// overlay size, then shift by the host origin. Returns null when the stage windows,
        /// overlay rectangle or scrollable element are missing, or when automation throws.
        /// </summary>
        public override System.Windows.Media.Matrix? TargetWindowToHostTransformation(System.Drawing.Rectangle hostSharingBounds)
        {
            System.Windows.Media.Matrix? result = null;

            System.Drawing.Rectangle? boundingRect = CalculateOverlayRectangle();
            IntPtr uiWindow;
            IntPtr outerWindow;

            if (boundingRect.HasValue && GetStageWindows(WindowHandle, out uiWindow, out outerWindow))
            {

                try
                {
                    AutomationElement uiElement = GetScrollableAutomationElement(outerWindow);
                    if (uiElement == null)
                    {
                        return null;
                    }

                    Boolean hsVisible = false;
                    Boolean vsVisible = false;
                    // Scrollability reported by the scroll pattern is treated as scrollbar
                    // visibility; without the pattern both flags stay false.
                    GetScrollbarVisibility(uiElement, out hsVisible, out vsVisible);

                    System.Windows.Media.Matrix matrix = new System.Windows.Media.Matrix();
                    // Scaling applies only when neither scrollbar shows; otherwise the matrix is a
                    // translation alone and coordinates keep the overlay's pixel scale.
                    if ((!hsVisible) && (!vsVisible))
                    {
                        // Example: host bounds of 1920x1080 and an overlay rectangle of 960x540
                        // give a scale of (2,2); the double casts keep the ratio fractional.
                        matrix.Scale(hostSharingBounds.Width / (double)boundingRect.Value.Width, hostSharingBounds.Height / (double)boundingRect.Value.Height);
                    }
                    // Translate is appended after Scale, so a point is scaled first and then
                    // offset by the host origin.
                    matrix.Translate(hostSharingBounds.X, hostSharingBounds.Y);
                    result = matrix;
                }
                catch (InvalidOperationException)
                {
                    Logger.Instance.Log("Unable to window to host transformation - invalid operation");
                }
                catch (ElementNotAvailableException)
                {
                    Logger.Instance.Log("Unable to window to host transformation - invalid operation");
                }
            }

            return result;
        }

        /// <summary>
        /// The strip of the conversation window's client area below the overlay rectangle, at full
        /// client width, pushed down by a horizontal scrollbar's height when one shows. Null when
        /// the stage is absent, either rectangle cannot be computed, or automation throws.
        /// </summary>
        override public System.Drawing.Rectangle? AreaUnderTarget
        {
            get
            {
                IntPtr uiWindow;
                IntPtr outerWindow;

                if (!GetStageWindows(WindowHandle, out uiWindow, out outerWindow))
                {
                    return null;
                }

                System.Drawing.Rectangle? uiRect;
                System.Drawing.Rectangle? convRect;

                try
                {
                    uiRect = CalculateOverlayRectangle();
                    convRect = GetClientRectInScreenCoords(WindowHandle);

                    if (!uiRect.HasValue || !convRect.HasValue)
                    {
                        return null;
                    }

                    bool horzScrollBarVisible = false;
                    bool vertScrollBarVisible = false;

                    // A missing scrollable element here is not treated as an error: the scrollbar
                    // flags simply stay false.
                    AutomationElement uiElement = GetScrollableAutomationElement(outerWindow);
                    if (uiElement != null)
                    {
                        GetScrollbarVisibility(uiElement, out horzScrollBarVisible, out vertScrollBarVisible);
                    }

                    double scrollbarHeight = 0;
                    if (horzScrollBarVisible)
                    {
                        scrollbarHeight = SystemParameters.HorizontalScrollBarHeight;
                    }

                    // Example: a conversation client bottom of 800, an overlay bottom of 700 and a
                    // visible 17-pixel horizontal scrollbar give a strip starting at 717 with a
                    // height of 83.
                    double areaUnderHeight = convRect.Value.Bottom - uiRect.Value.Bottom - scrollbarHeight;

                    return new System.Drawing.Rectangle(
                        convRect.Value.Left,
                        (int)(uiRect.Value.Bottom + scrollbarHeight),
                        convRect.Value.Width,
                        (int)areaUnderHeight);
                }
                catch (InvalidOperationException)
                {
                    Logger.Instance.Log("Unable to calculate AreaUnderTarget - invalid operation");
                    return null;
                }
                catch (ElementNotAvailableException)
                {
                    Logger.Instance.Log("Unable to calculate AreaUnderTarget - element not available");
                    return null;
                }
            }
        }

        /// <summary>
        /// Resolves the scrollable automation element's bounding rectangle and trims visible
        /// scrollbars from its bottom and right edges. It also lazily attaches the inner UI window
        /// monitor, which the base Dispose later releases. Returns null when the stage windows or
        /// the element are missing, or when automation throws.
        /// </summary>
        override protected System.Drawing.Rectangle? CalculateOverlayRectangle()
        {
            IntPtr uiWindow, outerWindow;

            if (!GetStageWindows(WindowHandle, out uiWindow, out outerWindow))
            {
                return null;
            }

            // The monitor is created once, on the first call that finds the stage, so later moves
            // of the UI window also wake the monitor thread.
            if (LyncInnerUIWindowMonitor == null)
            {
                LyncInnerUIWindowMonitor = new WindowLocationMonitor(uiWindow);
                LyncInnerUIWindowMonitor.OnLocationChanged += ConversationWindowLocationChanged;
            }

            try
            {
                AutomationElement uiElement = GetScrollableAutomationElement(outerWindow);
                if (uiElement == null)
                {
                    return null;
                }

                // BoundingRectangle is reported in screen coordinates, unlike the client
                // rectangles the base class works from.
                Rect boundsRect = (Rect)uiElement.GetCurrentPropertyValue(System.Windows.Automation.AutomationElement.BoundingRectangleProperty);

                Boolean hsVisible = false;
                Boolean vsVisible = false;
                GetScrollbarVisibility(uiElement, out hsVisible, out vsVisible);
                if (hsVisible)
                {
                    boundsRect.Height -= System.Windows.SystemParameters.HorizontalScrollBarHeight;
                }
                if (vsVisible)
                {
                    boundsRect.Width -= System.Windows.SystemParameters.VerticalScrollBarWidth;
                }

                // The int casts truncate fractional coordinates toward zero.
                System.Drawing.Rectangle result =
                    new System.Drawing.Rectangle(
                        (int)boundsRect.X,
                        (int)boundsRect.Y,
                        (int)boundsRect.Width,
                        (int)boundsRect.Height);

                // Logs only when the rectangle differs from the last one computed, so repeated
                // polls with no movement stay silent; previousRectangle is shared with the base
                // class.
                if (previousRectangle != result)
                {
                    Logger.Instance.Log(string.Format("CalculateOverlayRectangle: {0}", result), MessageSeverity.Informational);
                    previousRectangle = result;
                }

                return result;
            }
            catch (InvalidOperationException)
            {
                Logger.Instance.Log("Unable to calculate overlay rectangle - invalid operation", MessageSeverity.Error);
                return null;
            }
            catch (ElementNotAvailableException)
            {
                Logger.Instance.Log("Unable to calculate overlay rectangle - element not available", MessageSeverity.Error);
                return null;
            }
        }

        /// <summary>
        /// Reads the element's scroll pattern and reports its horizontal and vertical scrollability
        /// as the two flags; both stay false for a null element or one without the pattern.
        /// </summary>
        private void GetScrollbarVisibility(AutomationElement uiElement, out bool hsVisible, out bool vsVisible)
        {
            hsVisible = false;
            vsVisible = false;

            if (uiElement != null)
            {
                Boolean patternAvail = ((bool)uiElement.GetCurrentPropertyValue(System.Windows.Automation.AutomationElement.IsScrollPatternAvailableProperty));
                if (patternAvail)
                {
                    ScrollPattern scrollPattern = uiElement.GetCurrentPattern(ScrollPattern.Pattern) as ScrollPattern;
                    hsVisible = scrollPattern.Current.HorizontallyScrollable;
                    vsVisible = scrollPattern.Current.VerticallyScrollable;
                }
            }
        }

        /// <summary>
        /// Climbs three more window parents from the handle passed in, returning null as soon as
        /// any parent is missing. It then wraps the last window as an automation element and
        /// returns that element's parent in the raw view tree.
        /// </summary>
        private AutomationElement GetScrollableAutomationElement(IntPtr outerWindow)
        {
            outerWindow = WinInterop.GetParent(outerWindow); // "MediaViewClass"
            if (outerWindow == IntPtr.Zero)
            {
                return null;
            }

            outerWindow = WinInterop.GetParent(outerWindow); // "VideoMainClass"
            if (outerWindow == IntPtr.Zero)
            {
                return null;
            }

            outerWindow = WinInterop.GetParent(outerWindow); // "MediaViewHostContainerClass"
            if (outerWindow == IntPtr.Zero)
            {
                return null;
            }

            AutomationElement uiElement = AutomationElement.FromHandle(outerWindow);
            if (uiElement != null)
            {
                uiElement = TreeWalker.RawViewWalker.GetParent(uiElement);
            }

            return uiElement;
        }
    }
}
