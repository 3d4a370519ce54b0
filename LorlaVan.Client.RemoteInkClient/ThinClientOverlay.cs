using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Resources;
using LorlaVan.Client.InteropSBSDK;
using LorlaVan.Shared.Logging;
using System;
using System.Windows.Input;

namespace LorlaVan.Client.RemoteInkClient
{
    /// <summary>
    /// An <see cref="Overlay"/> implementing subclass that provides an overlay for thin clients.
    /// </summary>
    internal class ThinClientOverlay : Overlay
    {
        /// <summary>
        ///  The vertical buffer between where we want the toolbar to show up, and where it actually shows up
        /// </summary>
        private const uint TOOLBAR_VERTICAL_BUFFER = 2;

        /// <summary>
        /// Gets and sets the toolbar associated with this overlay.
        /// </summary>
        protected ThinClientToolbar toolBar;

        /// <summary>
        /// A private pen tool used for pens
        /// </summary>
        private DrawingTool penTool;

        /// <summary>
        /// A private pen tool used for erasers
        /// </summary>
        private DrawingTool eraserTool;

        /// <summary>
        /// A private pen tool used for highlighters, which acts mostly like a pen, but with varying
        /// levels of transparency
        /// </summary>
        private DrawingTool highlighterTool;

        /// <summary>
        /// Initializes a new instance of the <see cref="ThinClientOverlay"/> class.
        /// </summary>
        /// <param name="OnAnnotation">The handler to invoke when an annotation is made.</param>
        /// <param name="OverlayController">The <see cref="IOverlayController"/> instance to use for communications with the native side of the overlay.</param>
        public ThinClientOverlay(OverlayManager.OnAnnotationHandler OnAnnotation, IOverlayController OverlayController)
            : base(OnAnnotation, OverlayController)
        {
            // The toolbar is created with the overlay, on the overlay thread, but it is shown only
            // once positioning finds the target visible.
            this.toolBar = new ThinClientToolbar();
        }

        /// <summary>
        /// Gets the area under the drawings target window; the area under the target window is
        /// the area that the actual drawability of the window falls within.  For example, if full screen
        /// drawing is being used with control bars at the top of the screen, and the window that
        /// we are drawing in is at 1024x768 in the middle of the screen, calls to the target window
        /// would return rectangles absolutely positioned in the full screen region that the user sees,
        /// and calls to the area under the target window would return a view of the target window itself.
        /// </summary>
        private System.Drawing.Rectangle? AreaUnderTarget
        {
            get
            {
                // Stays null when the controller cannot measure the area; callers treat null as
                // unknown.
                System.Drawing.Rectangle? result = null;
                Action invocationTarget = () =>
                {
                    result = this.OverlayController.AreaUnderTarget;
                };
                //if the application is not set, make the overlay measurements synchronously, otherwise make them on the GUI thread.
                if (Application.Current == null)
                {
                    invocationTarget.Invoke();
                }
                else
                {
                    // Dispatcher.Invoke is synchronous, so result has been assigned before it is
                    // returned.
                    Application.Current.Dispatcher.Invoke(invocationTarget);
                }
                return result;
            }
        }


        /// <summary>
        /// Gets the height of the tool bar in a zoom-interop consistent way.
        /// </summary>
        private double ToolBarHeight
        {
            get
            {
                // Adds the 2-unit buffer; for example, a 40-high toolbar needs 42 units of free
                // space under the target.
                return this.toolBar.Height + TOOLBAR_VERTICAL_BUFFER;
            }
        }

        #region TYPE OVERRIDES

        /// <summary>
        /// Allows setting details on the window after it loads.
        /// </summary>
        /// <param name="sender">The object generating the event.</param>
        /// <param name="e">Any eventargs passed when the overlay loads.</param>
        protected override void Overlay_Loaded(object sender, RoutedEventArgs e)
        {
            // The base load runs first so that the window state it sets up exists before tools and
            // handlers are attached.
            base.Overlay_Loaded(sender, e); 

            MouseAware = true;

            // Location and size changes both reposition the toolbar so it follows the overlay.
            this.SizeChanged += this.OnOverlayWindowLocationOrSizeChanged;
            this.LocationChanged += this.OnOverlayWindowLocationOrSizeChanged;
            this.penTool = new DrawingTool(DrawingToolType.PEN, 1, Colors.Black);
            this.eraserTool = new DrawingTool(DrawingToolType.ERASER, 1, null);
            this.highlighterTool = new DrawingTool(DrawingToolType.HIGHLIGHTER, 1, Colors.YellowGreen);
            // The pen starts black with width 6, which replaces the width of 1 given when penTool
            // was created.
            this.OnStartPenTool(Colors.Black, 6);
            this.toolBar.OnSelectTool += this.OnStartSelectTool;
            this.toolBar.OnPenTool += this.OnStartPenTool;
            this.toolBar.OnHighlighterTool += this.OnStartHighlighterTool;
            this.toolBar.OnEraserTool += this.OnStartEraserTool;
            Logger.Instance.Log("Thin client overlay loaded", MessageSeverity.Informational);
        }

        /// <summary>
        /// De-initializes this overlay for reuse, allowing it to be later re-initialized as a different overlay type.
        /// </summary>
        public override void Detach()
        {
            Logger.Instance.Log("Detaching thin client overlay", MessageSeverity.Informational);
            // Base cleanup runs first; after that the toolbar is unhooked and closed, and the
            // field is set to null so later calls skip it.
            base.Detach();
            //unhook toolbar events, and close the toolbar
            if (this.toolBar != null)
            {
                this.toolBar.OnSelectTool -= this.OnStartSelectTool;
                this.toolBar.OnPenTool -= this.OnStartPenTool;
                this.toolBar.OnHighlighterTool -= this.OnStartHighlighterTool;
                this.toolBar.OnEraserTool -= this.OnStartEraserTool;
                this.toolBar.Close();
                this.toolBar = null;
            }
        }

        /// <summary>
        /// When overriden, enables or disables the overlay features.
        /// </summary>
        /// <param name="enabled">True if overlay features should be enabled.</param>
        /// <param name="isError">True if the reasons for disabling the overlay is an error.</param>
        /// <param name="disabledMessage">A message describing why the overlay was disabled.</param>
        public override void SetEnabled(bool enabled, bool isError, string disabledMessage)
        {
            base.SetEnabled(enabled, isError, disabledMessage);
            if (this.toolBar != null)
            {
                // The null check is repeated inside the action because a BeginInvoke that is
                // queued may run after Detach has cleared the toolbar.
                Action enableOrDisableAction = () =>
                {
                    if (this.toolBar != null)
                    {
                        if (enabled)
                        {
                            this.toolBar.EnableAllButtons();
                        }
                        else
                        {
                            this.toolBar.DisableAllButtons(disabledMessage, isError);
                        }
                    }
                };
                if (this.Dispatcher.CheckAccess())
                {
                    enableOrDisableAction.Invoke();
                }
                else
                {
                    // BeginInvoke does not wait, so the toolbar buttons may update after this
                    // method has returned.
                    this.Dispatcher.BeginInvoke(enableOrDisableAction);
                }
            }
        }

        #endregion

        /// <summary>
        /// set the proper location and size of the toolbar based on overlay location and size change
        /// </summary>
        /// <param name="sender">
        /// The <see cref="Overlay"/> window whose location or size has changed.
        /// </param>
        /// <param name="e"> no additional args needed for this<see cref="EventArgs"/> </param>
        private void OnOverlayWindowLocationOrSizeChanged(object sender, EventArgs e)
        {
            this.PositionToolBar();
        }
        
        /// <summary>
        ///     Sizes and moves a <see cref="ThinClientToolbar"/> based on its <see cref="IOverlayController"/>'s information.
        /// </summary>
        private void PositionToolBar()
        {
            //check whether the toolbar has actually been assigned to the overlay
            if (this.toolBar != null)
            {
                //conditionally hide the toolbar if the overlay is not shown anywhere
                if (this.OverlayController.IsIconic)
                {
                    // The flyout is hidden as well as the toolbar, so no flyout is left floating
                    // while the target is minimised.
                    this.toolBar.HideToolFlyout();
                    this.toolBar.Hide();
                    return;
                }
                      
                //conditionally show the toolbar if it's target overlay is shown (but the toolbar isn't)
                if (!this.toolBar.IsVisible)
                {
                    Logger.Instance.Log("Showing thin client toolbar", MessageSeverity.Informational);
                    // Making the overlay the owner keeps the toolbar above it and ties the
                    // toolbar's lifetime to the overlay.
                    this.toolBar.Owner = this;
                    this.toolBar.Show();
                }
                //if the toolbar is not at an acceptable location, enable user-centric dragability (a.k.a., IsMoveable)
                //so that it can be moved to a better spot.
                bool wasMoveable = this.toolBar.IsMoveable;
                bool isFullScreen = OverlayController.IsFullScreen;
                var areaUnderTarget = AreaUnderTarget;
                // If the area cannot be measured, an infinite height means there always counts as
                // enough room, and the toolbar goes just below the overlay.
                double underTargetHeight = double.PositiveInfinity;
                double underTargetTop = Top + Height;
                if (areaUnderTarget.HasValue)
                {
                    underTargetHeight = areaUnderTarget.Value.Height;
                    underTargetTop = areaUnderTarget.Value.Top;
                }
                else
                {
                    Logger.Instance.Log("Unable to determine the area under the target region (toolbar may not be in quite the right place)", MessageSeverity.Warning);
                }

                // The toolbar fits under the target only when the free height is at least the
                // toolbar height plus the buffer.
                var overTargetToolBar = underTargetHeight >= ToolBarHeight;
                // The toolbar is fixed in place only when it is not full screen and there is room
                // below the target; otherwise the user may drag it.
                if (this.toolBar.IsMoveable && !isFullScreen && overTargetToolBar)
                {
                    this.toolBar.IsMoveable = false;
                }
                else
                {
                    if (!this.toolBar.IsMoveable && (isFullScreen || !overTargetToolBar))
                    {
                        this.toolBar.IsMoveable = true;
                    }
                }

                //ensure there is not a flyout showing when the toolbar finally moves or when the user returns to
                //the region underneath it.
                this.toolBar.HideToolFlyout();

                //the free location looks weird in full screen mode.
                double toolBarLeft = this.Left + (this.Width / 2) - (this.toolBar.Width / 2);

                // This value is a top coordinate: it places the toolbar 2 units below the top of
                // the area under the target.
                double toolBarTop = underTargetTop + TOOLBAR_VERTICAL_BUFFER;

                //ensure that the toolbar stays positioned tightly in the user's view, instead of allowing it to go wherever it wants
                if (this.toolBar.IsMoveable)
                {
                    //if the toolbar is already at a reasonable free drag position, leave it where it is.
                    if (!wasMoveable)
                    {
                        //otherwise move it to its defaul position under the center of the capture window
                        this.toolBar.Left = toolBarLeft;
                        this.toolBar.Top = toolBarTop;
                    }
                    //if the toolbar can be moved, calculate the boundaries of the overlay, and then
                    //constrain the draggable area to the screen containing the overlay, or the overlay's bounds
                    //if the containing screen is unavailable for some reason.
                    var overlayBounds = this.OverlayController.OverlayContainerBounds;
                    if (overlayBounds.HasValue)
                    {
                        //constrain the draggable area to the screen containing the overlay
                        var screen = System.Windows.Forms.Screen.FromRectangle(overlayBounds.Value);
                        if (screen != null)
                        {
                            //hat-tip to http://social.msdn.microsoft.com/Forums/en-US/winforms/thread/1312d7c1-a674-4eb2-b609-a47e5a0eda39/ for
                            //the the code to get the working area
                            var screenWorkingArea = screen.WorkingArea;
                            //intersect is called to limit the area to its value in the last overlay resize/move, so that
                            //the area is not allowed to be moved beyond the boundaries of the overlay
                            screenWorkingArea.Intersect(overlayBounds.Value);
                            overlayBounds = screenWorkingArea;
                        }
                    }

                    // If the bounds are unknown, this is null, the same value used for a fixed
                    // toolbar.
                    this.toolBar.DraggableArea = overlayBounds;
                    return;
                }

                //otherwise force the toolbar back where it should be
                this.toolBar.DraggableArea = null;
                this.toolBar.Left = toolBarLeft;
                this.toolBar.Top = toolBarTop;
            }
        }        

        #region Select, Pen, Highlight and Erase Functions

        /// <summary>
        /// Sets the overlay to select mode, where the underlying window may be manipulated
        /// either directly, or by ink, the latter of which is disabled by the mode.
        /// </summary>
        public void OnStartSelectTool()
        {
            Logger.Instance.Log("Starting select tool", MessageSeverity.Informational);
            // Select mode sets the overlay not to respond to the mouse so that input reaches the
            // underlying window, and clears the tool so no ink is drawn.
            MouseAware = false;
            currentTool = null;
            this.Cursor = Cursors.Arrow;
        }


        /// <summary>
        /// Switches to the pen with the given colour and width; it changes the shared penTool
        /// instance, so those settings persist until the next call.
        /// </summary>
        public void OnStartPenTool(Color? color, int width)
        {
            Logger.Instance.Log("Starting pen tool", MessageSeverity.Informational);
            MouseAware = true;
            this.currentTool = this.penTool;
            penTool.StrokeColor = color;
            penTool.StrokeWidth = width;
            Uri loc = new Uri("/RemoteInkClient;component/Overlay/Cursors/pen_32bit.cur", UriKind.Relative);
            // Loads the pen cursor from the assembly's embedded resources.
            StreamResourceInfo resrc = Application.GetResourceStream(loc);
            Cursor customCursor = new Cursor(resrc.Stream);
            this.Cursor = customCursor;
        }

        /// <summary>
        /// Like the pen, but uses the shared highlighter tool and the highlighter cursor.
        /// </summary>
        public void OnStartHighlighterTool(Color? color, int width)
        {
            Logger.Instance.Log("Starting highlight tool", MessageSeverity.Informational);
            MouseAware = true;
            this.currentTool = this.highlighterTool;
            highlighterTool.StrokeColor = color;
            highlighterTool.StrokeWidth = width;
            Uri loc = new Uri("/RemoteInkClient;component/Overlay/Cursors/hilighter_32bit.cur", UriKind.Relative);
            StreamResourceInfo resrc = Application.GetResourceStream(loc);
            Cursor customCursor = new Cursor(resrc.Stream);
            this.Cursor = customCursor;
        }

        /// <summary>
        /// Switches to the eraser; only the width is set, because the eraser has no colour.
        /// </summary>
        public void OnStartEraserTool(int width)
        {
            Logger.Instance.Log("Starting erase tool", MessageSeverity.Informational);
            MouseAware = true;
            this.currentTool = this.eraserTool;
            this.eraserTool.StrokeWidth = width;
            Uri loc = new Uri("/RemoteInkClient;component/Overlay/Cursors/eraser_32bit.cur", UriKind.Relative);
            StreamResourceInfo resrc = Application.GetResourceStream(loc);
            Cursor customCursor = new Cursor(resrc.Stream);
            this.Cursor = customCursor;
        }
        #endregion
    }
}
