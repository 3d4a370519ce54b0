using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using System.Windows.Threading;

using LorlaVan.Client.InteropSBSDK;
using LorlaVan.Shared.ClientMessaging;
using LorlaVan.Shared.InteropWin32;
using LorlaVan.Shared.Logging;
using LorlaVan.Shared.Messaging;

namespace LorlaVan.Client.RemoteInkClient
{
    /// <summary>
    /// Interaction logic for Overlay.xaml
    /// </summary>
    internal partial class Overlay : Window
    {
        #region Types
        /// <summary>
        /// Container for transformations and attributes of the current annotation.
        /// </summary>
        private class CurrentInk
        {
            public SolidColorBrush lineBrush;
            public int lineWidth;
            public int lastX;
            public int lastY;
            public Canvas canvas;

            public Guid guid = Guid.Empty;

            public Matrix? targetWindowToOverlayTransform;
            public Matrix? targetWindowToHostTransform;
            public Matrix hostToTargetWindowTransform;
        }

        /// <summary>
        /// Container for handling stale canvases.
        /// </summary>
        private class CanvasEntry
        {
            private Canvas canvas;
            private DateTime timeStamp;

            public CanvasEntry(Canvas canvas)
            {
                this.canvas = canvas;
                this.timeStamp = DateTime.Now;
            }

            public Canvas Canvas
            {
                get { return this.canvas; }
            }

            public bool IsOlderThan(DateTime dateTime)
            {
                return (this.timeStamp < dateTime);
            }
        }

        /// <summary>
        /// Container for an animation to remove a canvas.
        /// </summary>
        private class RemoveCanvasStoryBoard : Storyboard
        {
            Action removeAction;
            DoubleAnimation fadeOutAnimation = new DoubleAnimation();

            public RemoveCanvasStoryBoard(Canvas canvas, Action removeAction)
            {
                this.removeAction = removeAction;

                fadeOutAnimation.From = 1.0;
                fadeOutAnimation.To = 0.0;
                fadeOutAnimation.Duration = new Duration(TimeSpan.FromMilliseconds(1000.0));
                // The fade waits Config.LocalInkRemovalDelay milliseconds and then runs for one
                // second, so local ink stays visible for that delay plus 1 s.
                fadeOutAnimation.BeginTime = TimeSpan.FromMilliseconds(Config.LocalInkRemovalDelay);

                // The animation targets the canvas by name. This relies on AddCanvas having
                // registered that name in this window's NameScope, and on Begin(this) resolving it
                // there.
                Storyboard.SetTargetName(fadeOutAnimation, canvas.Name);
                Storyboard.SetTargetProperty(fadeOutAnimation, new PropertyPath(UIElement.OpacityProperty));
                
                fadeOutAnimation.Completed += fadeOutCompleted;
                Children.Add(fadeOutAnimation);
            }

            void fadeOutCompleted(object sender, EventArgs e)
            {
                // The handler is detached before removeAction runs so that the removal happens
                // only once.
                fadeOutAnimation.Completed -= fadeOutCompleted;
                this.removeAction();
            }
        }
        #endregion

        #region Fields
        private const int MAX_CANVAS_AGE_SECONDS = 20;
        // State of the current ink.
        private CurrentInk currentInk = null;

        // How we will draw.
        protected DrawingTool currentTool = null;

        // Handler to send annotations to server.
        private OverlayManager.OnAnnotationHandler OnAnnotation = null;

        // Whether inking is allowed (determined from messages from the host).
        private bool hostInkEnabled = false;

        private bool CanInk
        {
            get
            {
                if (!hostInkEnabled)
                {
                    Logger.Instance.Log("Inking explicitly disabled", MessageSeverity.Debug);
                    return false;
                }

                // An empty rectangle means no ScreenBounds message has arrived yet. Without one,
                // the stroke width in OnPenMove and the host transform cannot be computed.
                if (hostSharingBounds.IsEmpty)
                {
                    Logger.Instance.Log("Inking disabled because host has not supplied sharing bounds", MessageSeverity.Debug);
                    return false;
                }

                return true;
            }
        }

        /// <summary>
        /// The Overlay window receives some Windows messages and forwards appropriately
        /// the messages that it currently understands.
        /// </summary>
        protected IOverlayController OverlayController = null;

        // Window handle
        protected IntPtr windowHandle = IntPtr.Zero;

        // Cannot be a transparent brush because it won't receive mouse input.
        // Make a nearly transparent brush for mouse sensitivity.
        private SolidColorBrush almostTransparentBrush = null;

        // This provides the local user with screen area that may be annotated.
        // There can be multiple regions shared by the host, and they may all be of
        // different sizes. The host will send region definitions, as a list of points,
        // and we check incoming points to see if they are in bounds when the stroke begins.
        private ClipManager clipManager = new ClipManager();

        // Whether the overlay receives mouse input.
        private bool mouseAware = false;

        public bool MouseAware
        {
            get
            {
                return this.mouseAware;
            }
            set
            {
                this.mouseAware = value;
                if (value)
                {
                    this.Background = this.almostTransparentBrush;
                }
                else
                {
                    this.Background = Brushes.Transparent;
                }
            }
        }

        // Counter used to give each stroke canvas a unique name for its animation.
        private int canvasNameCount = 0;

        // Canvases of strokes sent to the host and not yet acknowledged.
        private Dictionary<Guid, CanvasEntry> activeCanvases = new Dictionary<Guid, CanvasEntry>();

        // Removes canvases whose strokes were never acknowledged by the host.
        private DispatcherTimer staleCanvasTimer = new DispatcherTimer();

        // Screen sharing area (region) as reported by the host.
        private System.Drawing.Rectangle hostSharingBounds = System.Drawing.Rectangle.Empty;
        #endregion

        /// <summary>
        /// Constructs an Overlay container.
        /// </summary>
        /// <param name="OnAnnotation">The method to call to annotate.</param>
        public Overlay(OverlayManager.OnAnnotationHandler OnAnnotation, IOverlayController OverlayController)
            : this(OnAnnotation, OverlayController, true)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Overlay"/> class.
        /// </summary>
        /// <param name="OnAnnotation">The on annotation.</param>
        /// <param name="OverlayController">The overlay controller.</param>
        /// <param name="initializeComponent">If true, call InitializeComponent() to load the partner XAML file.</param>
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "1", Justification = "'this', 'sender', 'device' and 'application' are not user data.")]
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "2", Justification = "'this', 'sender', 'device' and 'application' are not user data.")]
        protected Overlay(OverlayManager.OnAnnotationHandler OnAnnotation, IOverlayController OverlayController, bool initializeComponent)
        {
            if (initializeComponent)
            {
                InitializeComponent();
            }

            this.OnAnnotation = OnAnnotation;
            this.OverlayController = OverlayController;
            // Alpha 1 of 255 looks invisible but still makes the window hit-testable, whereas a
            // fully transparent background lets mouse input pass through.
            this.almostTransparentBrush = new SolidColorBrush(Color.FromArgb(1, 0, 0, 0));
            this.currentTool = null;
        }

        #region Public methods

        public void IssueMessageBox(string messageBoxText, string caption)
        {
            UIHelper.IssueMessageBox(this, messageBoxText, caption);
        }

        /// <summary>
        /// Receives incoming messages as observer.
        /// </summary>
        /// <param name="remoteMessage">The remote message.</param>
        public void HandleMessage(IRemoteMessage remoteMessage)
        {
            if (remoteMessage is AnnotationAcknowledgement)
            {
                HandleAcknowledgement(remoteMessage as AnnotationAcknowledgement);
            }
            else if (remoteMessage is HostRegions)
            {
                HandleHostRegions(remoteMessage as HostRegions);
            }
            else if (remoteMessage is ConferenceState)
            {
                HandleConferenceState(remoteMessage as ConferenceState);
            }
            else if (remoteMessage is HostProperties)
            {
                HandleHostProperties(remoteMessage as HostProperties);
            }
            else if (remoteMessage is ScreenBounds)
            {
                HandleScreenBounds(remoteMessage as ScreenBounds);
            }
            else if (remoteMessage is StateChange)
            {
                HandleStateChange(remoteMessage as StateChange);
            }
        }
        #endregion

        #region Message Handling
        /// <summary>
        /// Handles an incoming Acknowledgement to an incoming annotation. Remove the canvas.
        /// </summary>
        /// <param name="acknowledgement">The acknowledgement.</param>
        private void HandleAcknowledgement(AnnotationAcknowledgement acknowledgement)
        {
            // The canvas is removed whatever the acknowledgement code, so a rejected stroke still
            // fades out locally.
            RemoveActiveCanvas(acknowledgement.AnnotationGuid);

            if (acknowledgement.AckCode != AnnotationAcknowledgement.Acknowledgement_Code.ACK)
            {
                Logger.Instance.Log("Annotation was sent and received but not injected! Code : " + acknowledgement.AckCode.ToString(), MessageSeverity.Warning);
            }
        }

        /// <summary>
        /// Handles an incoming ConferenceState and its nested messages.
        /// </summary>
        /// <param name="conferenceState">State of the conference.</param>
        private void HandleConferenceState(ConferenceState conferenceState)
        {
            Logger.Instance.Log("Received ConferenceState; RemoteInkEnabled is " + conferenceState.RemoteInkEnabled, MessageSeverity.Debug);

            // Store this here in case HostProperties indicate a later failure.
            hostInkEnabled = conferenceState.RemoteInkEnabled;

            bool isError = false;
            string error = StringConstants.OVERLAY_DISABLED;
            // SetEnabled can only clear hostInkEnabled; it never sets it. The nested host
            // properties handled next may therefore still disable inking after this state enabled
            // it.
            SetEnabled(hostInkEnabled, isError, error);

            if (conferenceState.HostProperties != null)
            {
                HandleHostProperties(conferenceState.HostProperties);
            }
        }

        private void HandleHostProperties(HostProperties hostProperties)
        {
            foreach (var key in hostProperties.Keys)
            {
                if (!HandleStringMessage(hostProperties[key]))
                {
                    Logger.Instance.Log("Unable to deserialize host property: " + key, MessageSeverity.Error);
                }
            }
        }

        private bool HandleStringMessage(string message)
        {
            IRemoteMessage remoteMessage;
            // Nested messages go back through HandleMessage. A property that holds another
            // ConferenceState or StateChange recurses again.
            if (MessageSerializer.DeserializeXMLString(out remoteMessage, message))
            {
                // Nested messages are handled recursively.
                HandleMessage(remoteMessage);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Handles an incoming ScreenBounds message, which reports the sharing area of the presenter's display.
        /// </summary>
        /// <param name="screenBounds">The screen bounds.</param>
        private void HandleScreenBounds(ScreenBounds screenBounds)
        {
            hostSharingBounds = screenBounds.Bounds;
            Logger.Instance.Log("Received ScreenBounds " + hostSharingBounds, MessageSeverity.Debug);
        }

        private void HandleStateChange(StateChange stateChange)
        {
            string message = stateChange.PropertyValue;
            if (!HandleStringMessage(message))
            {
                Logger.Instance.Log("Unable to deserialize host property: " + stateChange.PropertyName, MessageSeverity.Error);
            }
        }

        private void HandleHostRegions(HostRegions hostRegions)
        {
            // A message with a null region list keeps the previous regions rather than clearing
            // them.
            if (hostRegions.RegionList == null) return;

            Logger.Instance.Log("Received HostRegions with " + hostRegions.RegionList.Count + " regions", MessageSeverity.Debug);

            clipManager.SetRegions(hostRegions);
        }
        #endregion

        /// <summary>
        /// SetEnabled may be called before the Overlay's handle exists and details are potentially incomplete.
        /// By default, we maintain our internal enabled flag.
        /// </summary>
        /// <param name="enabled"></param>
        /// <param name="isError"></param>
        /// <param name="disabledMessage"></param>
        public virtual void SetEnabled(bool enabled, bool isError, string disabledMessage)
        {
            if (!enabled)
            {
                hostInkEnabled = false;
            }
        }

        public virtual void Detach()
        {
            if (this.OverlayController != null)
            {
                this.OverlayController.OnOverlayWindowLocationChanged -= OverlayWindowLocationChanged;
            }

            this.currentTool = null;
            this.MouseMove -= Overlay_MouseMove;
            this.MouseLeftButtonDown -= Overlay_MouseLeftButtonDown;
            this.MouseLeftButtonUp -= Overlay_MouseLeftButtonUp;
        }

        /// <summary>
        /// Handler to do window initializations, including delayed lookup for the target window.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "1", Justification = "'this', 'sender', 'device' and 'application' are not user data.")]
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "2", Justification = "'this', 'sender', 'device' and 'application' are not user data.")]
        protected virtual void Overlay_Loaded(object sender, RoutedEventArgs e)
        {
            // Get access to the window handle of this window and keep it out of the alt-tab list.
            WindowInteropHelper helper = new WindowInteropHelper(this);
            this.windowHandle = helper.Handle;

            if (WindowUtils.RemoveFromAltTabList(this.windowHandle) == IntPtr.Zero)
            {
                Logger.Instance.Log("Unable to remove overlay window from alt-tab list", MessageSeverity.Debug);
            }

            if (OverlayController != null)
            {
                this.OverlayController.OnOverlayWindowLocationChanged += OverlayWindowLocationChanged;
            }

            if (Config.AugmentOverlay)
            {
                AugmentDisplay();
            }

            // A NameScope must exist on the window before any canvas name is registered or any
            // removal storyboard begins.
            NameScope.SetNameScope(this, new NameScope());

            MouseLeftButtonDown += Overlay_MouseLeftButtonDown;
            MouseMove += Overlay_MouseMove;
            MouseLeftButtonUp += Overlay_MouseLeftButtonUp;

            // The stale sweep starts only after load. Unloaded stops it, and the remove call there
            // unsubscribes through delegate equality, which matches because the target and method
            // are the same.
            staleCanvasTimer.Tick += new EventHandler(StaleCanvasTimerTick);
            staleCanvasTimer.Interval = TimeSpan.FromSeconds(MAX_CANVAS_AGE_SECONDS);
            staleCanvasTimer.Start();
        }

        protected virtual void Overlay_Unloaded(object sender, RoutedEventArgs e)
        {
            staleCanvasTimer.Tick -= new EventHandler(StaleCanvasTimerTick);
            staleCanvasTimer.Stop();

            Detach();
        }

        private void OverlayWindowLocationChanged(System.Drawing.Rectangle? rect)
        {
            // The location callback may arrive off the UI thread. Null rectangles are ignored
            // here, so only RepositionOverlay(null) from pen-down re-stacks without moving the
            // window.
            if (!rect.HasValue) return;

            Action action = delegate()
            {
                RepositionOverlay(rect);
            };

            if (this.Dispatcher.CheckAccess())
            {
                action();
            }
            else
            {
                this.Dispatcher.BeginInvoke(action);
            }
        }

        private void RepositionOverlay(System.Drawing.Rectangle? rect)
        {
            WindowInterop windowInterop = new WindowInterop();

            System.IntPtr targetWindow = this.OverlayController.TargetWindowHandle;
            System.IntPtr parentWindow;

            // The code walks up to the top-level ancestor, because z-order is set between
            // top-level windows. The overlay is then placed just above the window before that
            // ancestor in z-order.
            while ((parentWindow = windowInterop.GetParent(targetWindow)) != IntPtr.Zero)
            {
                targetWindow = parentWindow;
            }

            System.IntPtr windowToInsertAfter = windowInterop.GetWindow(targetWindow, GetWindow_Cmd.GW_HWNDPREV);

            int x = 0;
            int y = 0;
            int width = 0;
            int height = 0;
            SetWindowPosFlags uFlags = 0;

            if (rect.HasValue)
            {
                x = rect.Value.Left;
                y = rect.Value.Top;
                width = rect.Value.Right - rect.Value.Left;
                height = rect.Value.Bottom - rect.Value.Top;
            }
            else
            {
                // With a null rectangle only the z-order changes. Pen-down uses this to bring the
                // overlay back above the target without moving it.
                uFlags = SetWindowPosFlags.SWP_NOMOVE | SetWindowPosFlags.SWP_NOSIZE;
            }

            windowInterop.SetWindowPos(windowHandle, windowToInsertAfter, x, y, width, height, uFlags);
        }

        private void AugmentDisplay()
        {
            HorizontalAlignment[] horizontalAlignment = new HorizontalAlignment[] { HorizontalAlignment.Right, 
                HorizontalAlignment.Left, HorizontalAlignment.Left, HorizontalAlignment.Right };

            VerticalAlignment[] verticalAlignment = new VerticalAlignment[] { VerticalAlignment.Bottom, 
                VerticalAlignment.Bottom, VerticalAlignment.Top, VerticalAlignment.Top };

            for (int i = 0; i < 4; i++)
            {
                // Each corner marker drops vertex i from a 50×50 square, leaving a triangle. The
                // alignment arrays put a marker in each corner of the frame.
                Point[] points = new Point[] { new Point(0, 0), new Point(50, 0), new Point(50, 50), new Point(0, 50) };
                PointCollection pointCollection = new PointCollection();
                for (int j = 0; j < points.Length; j++)
                {
                    if (j != i)
                    {
                        pointCollection.Add(points[j]);
                    }
                }

                Polygon p = new Polygon();
                p.Stroke = Brushes.White;
                p.Fill = Brushes.Red;
                p.Points = pointCollection;
                p.HorizontalAlignment = horizontalAlignment[i];
                p.VerticalAlignment = verticalAlignment[i];

                OverlayFrame.Children.Add(p);
            }
        }

        #region Drawing Methods

        /// <summary>
        /// Called from Overlay_MouseLeftButtonDown as well as C# and JavaScript hooks for pressure-sensitive pens.
        /// </summary>
        /// <param name="tool">DrawingTool device</param>
        /// <param name="x">X coordinate</param>
        /// <param name="y">Y coordinate</param>
        protected void OnPenDown(DrawingTool tool, int x, int y, bool transformToOverlay)
        {
            if (!hostInkEnabled && MessageText != null)
            {
                MessageText.Visibility = Visibility.Visible;
            }

            // Only one stroke at a time is allowed. A second pen-down keeps the existing stroke
            // rather than starting a new one.
            if (currentInk != null)
            {
                Logger.Instance.Log("Ignoring second pen down event.", MessageSeverity.Debug);
                return;
            }

            InitializeCurrentInk(transformToOverlay);
            if (currentInk == null)
            {
                return;
            }

            SolidColorBrush lineBrush = null;

            Color? strokeColor = tool.StrokeColor;
            bool drawHighlighter = (tool.Type == DrawingToolType.HIGHLIGHTER);
            if (tool.StrokeColor.HasValue)
            {
                if (drawHighlighter)
                {
                    // The highlighter brush keeps the tool's RGB but forces alpha to 1 so that
                    // overlapping line segments do not stack their transparency. The see-through
                    // look comes from the canvas opacity instead.
                    lineBrush = new SolidColorBrush(Color.FromScRgb(1f, strokeColor.Value.ScR, strokeColor.Value.ScG, strokeColor.Value.ScB));
                }
                else
                {
                    lineBrush = new SolidColorBrush(strokeColor.Value);
                }
            }
            else
            {
                // This should happen for only the case of a highlighter.
                lineBrush = Brushes.White;
            }

            currentInk.lineBrush = lineBrush;
            currentInk.lineWidth = tool.StrokeWidth;

            currentInk.lastX = x;
            currentInk.lastY = y;

            // Transforms points from window coordinates to host coordinates.
            if (OnAnnotation != null)
            {
                System.Windows.Point thisPoint = new System.Windows.Point(x, y);
                // The pen-down point is mapped to the host first, because region membership is
                // tested in host coordinates.
                System.Windows.Point hostPoint = currentInk.targetWindowToHostTransform.Value.Transform(thisPoint);

                Logger.Instance.Log("OnPenDown: " + thisPoint + " tranformed to host: " + hostPoint.ToString(CultureInfo.InvariantCulture), MessageSeverity.Debug);

                // Check to see if annotation is inside a valid segment (partial window).
                Geometry geometry = clipManager.FindGeometryWithPoint(hostPoint);
                if (geometry == null)
                {
                    Logger.Instance.Log("Ignoring point outside injectable region.", MessageSeverity.Debug);
                    currentInk = null;
                    return;
                }

                // A missing color is treated as a highlighter, and both cases draw at 0.7 opacity
                // locally. The highlighter brush itself is forced to full alpha in the brush
                // set-up above, so the canvas opacity is the only transparency.
                if (!tool.StrokeColor.HasValue || drawHighlighter)
                {
                    // If this is a highlighter, it wants to have opacity.
                    currentInk.canvas.Opacity = 0.7;
                }

                // Store this canvas.
                lock (activeCanvases)
                {
                    // Keyed by the stroke GUID made in InitializeCurrentInk. A fresh GUID per
                    // stroke keeps Add from throwing on a duplicate key. The entry is timestamped
                    // now, so a stroke that is never acknowledged is swept by StaleCanvasTimerTick
                    // once it is older than MAX_CANVAS_AGE_SECONDS.
                    activeCanvases.Add(currentInk.guid, new CanvasEntry(currentInk.canvas));
                }
                
                // The canvas joins the tree before its Clip is set, and after the region check, so
                // a stroke that starts outside every host region never leaves a canvas or an
                // activeCanvases entry behind.
                AddCanvas(currentInk.canvas);

                // Clip the canvas to the injectable region.
                currentInk.canvas.Clip = geometry.Clone();

                // The clip geometry is in host coordinates. Matrix is a struct, so this copy
                // leaves hostToTargetWindowTransform unchanged. Appending maps host to target
                // window and then target window to overlay, giving a clip in overlay coordinates.
                Matrix transform = currentInk.hostToTargetWindowTransform;
                transform.Append(currentInk.targetWindowToOverlayTransform.Value);

                // Transform to overlay window coordinates.
                currentInk.canvas.Clip.Transform = new MatrixTransform(transform);

                if (Config.AugmentOverlay)
                {
                    currentInk.canvas.Background = Brushes.LightGreen.Clone();
                    currentInk.canvas.Background.Opacity = 0.4;
                }

                // Handle marker color.
                LorlaVan.Shared.ClientMessaging.AnnotationType annotationType = LorlaVan.Shared.ClientMessaging.AnnotationType.Eraser;
                Color lineColor = currentInk.lineBrush.Color;
                if (tool.StrokeColor.HasValue)
                {
                    if (drawHighlighter)
                    {
                        // It is a highlighter; use that.
                        annotationType = LorlaVan.Shared.ClientMessaging.AnnotationType.Highlighter;
                        // For a highlighter, the host receives the tool's original color including
                        // its alpha, not the opaque local brush.
                        lineColor = tool.StrokeColor.Value;
                    }
                    else
                    {
                        annotationType = LorlaVan.Shared.ClientMessaging.AnnotationType.Pen;
                    }
                }

                // Announce the stroke, then annotate its first point so that the dot appears properly.
                OnAnnotation(new AnnotationHeader()
                {
                    AnnotationGuid = currentInk.guid,
                    AnnotType = annotationType,
                    Color = EncodeColor(lineColor),
                    StrokeWidth = tool.StrokeWidth
                });

                // OnAnnotation can run handlers that clear hostInkEnabled, for example through
                // SetEnabled after a send failure. In that case the canvas starts fading and the
                // stroke is dropped before any segment goes out. The activeCanvases entry stays
                // until an acknowledgement or the stale sweep removes it.
                if (!hostInkEnabled)
                {
                    Logger.Instance.Log("Overlay: skipping second annotation on pen-down due to server failure", MessageSeverity.Debug);
                    RemoveCanvas(currentInk.canvas); 
                    currentInk = null;
                    return;
                }

                OnAnnotation(new AnnotationSegment()
                {
                    AnnotationGuid = currentInk.guid,
                    X = hostPoint.X,
                    Y = hostPoint.Y                    
                });
            }
        }

        private uint EncodeColor(Color color)
        {
            uint A = color.A;
            uint R = color.R;
            uint G = color.G;
            uint B = color.B;

            // The color is packed as 0xAARRGGBB. For example, A=255, R=16, G=32, B=48 gives
            // 0xFF102030. Each channel is at most 255 and sits in its own byte, so adding the
            // shifted values never carries into a neighbour.
            return (A << 24) + (R << 16) + (G << 8) + B;
        }

        protected void OnPenUp(int x, int y)
        {
            if (MessageText != null)
            {
                MessageText.Visibility = Visibility.Collapsed;
            }

            if (currentInk == null)
            {
                return;
            }

            if (Config.AugmentOverlay && currentInk.canvas != null)
            {
                currentInk.canvas.Background.Opacity = 0.0;
            }

            // Signal the end of the stroke.
            if (OnAnnotation != null)
            {
                // The footer is sent only when a stroke is in progress. A stroke dropped at
                // pen-down never gets one.
                OnAnnotation(new AnnotationFooter() { AnnotationGuid = currentInk.guid });
            }
            
            currentInk = null;
        }

        protected void OnPenMove(int x, int y)
        {
            if (currentInk == null)
            {
                return;
            }

            // A move to the same integer pixel would add a zero-length line and send a duplicate
            // segment, so it is skipped.
            if ((x == currentInk.lastX) && (y == currentInk.lastY))
            {
                return;
            }

            // Transform target window coordinates to overlay coordinates.
            Line line = new Line();
            // lastX and lastY hold raw mouse positions in target-window coordinates. Each one is
            // mapped to overlay coordinates for drawing, and separately to host coordinates for
            // sending.
            Point p = currentInk.targetWindowToOverlayTransform.Value.Transform(new Point(currentInk.lastX, currentInk.lastY));
            line.X1 = p.X;
            line.Y1 = p.Y;

            p = currentInk.targetWindowToOverlayTransform.Value.Transform(new Point(x, y));
            line.X2 = p.X;
            line.Y2 = p.Y;

            // We need to transform a pen width, so mimic the line transform and use length.
            System.Windows.Vector v = new System.Windows.Vector(currentInk.lineWidth, 0);
            v = currentInk.hostToTargetWindowTransform.Transform(v);
            // The pen width is a host-space length. It is mapped into target-window space, then
            // scaled by 0.0008 times the host sharing width. For example, a mapped length of 5 on
            // a 1920-wide share gives 5 × 1920 × 0.0008 = 7.68 px. Results of 1 or less are
            // clamped to 1 so the line stays visible.
            line.StrokeThickness = v.Length * this.hostSharingBounds.Width * 0.0008;
            if (line.StrokeThickness <= 1.0)
            {
                line.StrokeThickness = 1.0;
            }

            line.Stroke = currentInk.lineBrush;

            PenLineCap capStyle = PenLineCap.Round;
            line.StrokeStartLineCap = capStyle;
            line.StrokeEndLineCap = capStyle;

            // The last point is updated before drawing and sending so that the next segment starts
            // here even if either of those steps throws.
            currentInk.lastX = x;
            currentInk.lastY = y;

            DrawLine(line);

            if (OnAnnotation != null)
            {
                // Transform the annotation to the host model.
                System.Windows.Point boundsPoint = currentInk.targetWindowToHostTransform.Value.Transform(new System.Windows.Point(x, y));
                OnAnnotation(new AnnotationSegment()
                {
                    AnnotationGuid = currentInk.guid,
                    X = boundsPoint.X,
                    Y = boundsPoint.Y
                });
            }
        }

        private void Overlay_MouseMove(object sender, MouseEventArgs e)
        {
            if ((e.LeftButton == MouseButtonState.Pressed) && currentTool != null && currentTool.Type != DrawingToolType.ERASER)
            {
                Point eventLocation = e.GetPosition(this);
                try
                {
                    OnPenMove((int)eventLocation.X, (int)eventLocation.Y);
                }
                catch (Exception ex)
                {
                    Logger.Instance.Log("Unexpected exception in Overlay_MouseDown", ex, MessageSeverity.Error);
                }
            }
        }

        private void Overlay_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            Point eventLocation = e.GetPosition(this);
            try
            {
                // Capture is released before the pen-up is handled, so a throw inside OnPenUp
                // cannot leave the mouse captured.
                ReleaseMouseCapture();
                OnPenUp((int)eventLocation.X, (int)eventLocation.Y);
            }
            catch (Exception ex)
            {
                Logger.Instance.Log("Unexpected exception in Overlay_MouseLeftButtonUp", ex, MessageSeverity.Error);
            }
        }

        private void Overlay_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The overlay is brought back above the target window before inking, in case other
            // windows were raised over it since the last pen-down.
            RepositionOverlay(null);

            if (currentTool != null && currentTool.Type != DrawingToolType.ERASER)
            {
                Point eventLocation = e.GetPosition(this);
                try
                {
                    if (!this.CaptureMouse())
                    {
                        Logger.Instance.Log("Unable to capture mouse!", MessageSeverity.Debug);
                    }

                    // For purposes of both real and augmented annotations,
                    // we need a transform from our overlay window client
                    // area to the target's. We can leave it until the
                    // pen goes down, as the coordinates are the same
                    // regardless of how things move in between, as long as
                    // the target does not move at all.
                    OnPenDown(currentTool, (int)eventLocation.X, (int)eventLocation.Y, false);
                }
                catch (Exception ex)
                {
                    Logger.Instance.Log("Unexpected exception in Overlay_MouseLeftButtonDown", ex, MessageSeverity.Error);
                }
            }
        }

        /// <summary>
        /// Draws the line.
        /// </summary>
        /// <param name="line">The line.</param>
        protected virtual void DrawLine(System.Windows.Shapes.Line line)
        {
            if (currentInk != null && currentInk.canvas != null)
            {
                currentInk.canvas.Children.Add(line);
            }
        }

        /// <summary>
        /// Adds the canvas.
        /// </summary>
        /// <param name="canvas">The canvas.</param>
        protected virtual void AddCanvas(Canvas canvas)
        {
            OverlayFrameDispatcherInvoke(delegate()
            {
                // Each canvas gets a unique name from an ever-increasing counter. RegisterName
                // throws on a duplicate, and the storyboard needs the name to find its target.
                canvas.Name = "canvas" + canvasNameCount++;
                this.RegisterName(canvas.Name, canvas);
                OverlayFrame.Children.Add(canvas);
            });
        }

        /// <summary>
        /// Removes the canvas after fade out
        /// </summary>
        /// <param name="canvas">The canvas.</param>
        protected virtual void RemoveCanvas(Canvas canvas)
        {
            OverlayFrameDispatcherInvoke(delegate()
            {
                Action removeAction = delegate()
                {
                    DeferredRemoveCanvas(canvas);
                };

                RemoveCanvasStoryBoard removeCanvasStoryBoard = new RemoveCanvasStoryBoard(canvas, removeAction);
                removeCanvasStoryBoard.Begin(this);
            });
        }

        /// <summary>
        /// Deferred removal of canvas from canvas list. Only called from a completion handler of an animation.
        /// </summary>
        /// <param name="canvas">The canvas.</param>
        private void DeferredRemoveCanvas(Canvas canvas)
        {
            OverlayFrameDispatcherInvoke(delegate()
            {
                OverlayFrame.Children.Remove(canvas);
            });
        }
        #endregion

        private void InitializeCurrentInk(bool transformToOverlay)
        {
            // currentInk is cleared first so that every early return leaves it null, which
            // OnPenDown takes to mean no stroke.
            currentInk = null;

            if (!CanInk) return;

            CurrentInk ink = new CurrentInk();

            if (OverlayController != null)
            {
                ink.targetWindowToHostTransform = this.OverlayController.TargetWindowToHostTransformation(hostSharingBounds);
                ink.targetWindowToOverlayTransform = this.OverlayController.TargetWindowToOverlayTransformation(windowHandle);
                // When the pen is not already in overlay coordinates and the overlay mapping is
                // not the identity, the two transforms are rebuilt. The host transform becomes the
                // inverse of the overlay mapping, and the overlay transform becomes the host
                // mapping.
                if (!transformToOverlay && ink.targetWindowToOverlayTransform.HasValue && !ink.targetWindowToOverlayTransform.Value.IsIdentity)
                {
                    ink.targetWindowToHostTransform
                        = this.OverlayController.TargetWindowToOverlayTransformation(this.windowHandle);
                    if (ink.targetWindowToHostTransform.HasValue)
                    {
                        Matrix m = ink.targetWindowToHostTransform.Value;
                        m.Invert();
                        ink.targetWindowToHostTransform = m;
                    }

                    ink.targetWindowToOverlayTransform
                        = this.OverlayController.TargetWindowToHostTransformation(hostSharingBounds);
                }
            }

            // Without both transforms the ink cannot be placed or sent, so currentInk stays null
            // and OnPenDown abandons the stroke.
            if (!ink.targetWindowToHostTransform.HasValue || !ink.targetWindowToOverlayTransform.HasValue)
            {
                Logger.Instance.Log("Unable to transform coordinates.", MessageSeverity.Debug);
                return;
            }

            // The inverse is needed to build the clip transform in OnPenDown. A singular matrix
            // would make Invert throw, so the stroke is refused here instead.
            if (!ink.targetWindowToHostTransform.Value.HasInverse)
            {
                Logger.Instance.Log("targetWindowToHostTransform does not have an inverse!", MessageSeverity.Debug);
                return;
            }

            ink.hostToTargetWindowTransform = ink.targetWindowToHostTransform.Value;
            ink.hostToTargetWindowTransform.Invert();

            ink.guid = Guid.NewGuid();
            ink.canvas = new Canvas();

            currentInk = ink;
        }

        /// <summary>
        /// Cleans up stale sheets of ink.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void StaleCanvasTimerTick(object sender, EventArgs e)
        {
            lock (activeCanvases)
            {
                // An entry becomes stale MAX_CANVAS_AGE_SECONDS after its pen-down. Because the
                // timer also ticks at that interval, an unacknowledged canvas lasts between 20 and
                // 40 seconds before it starts to fade.
                DateTime staleTime = DateTime.Now - TimeSpan.FromSeconds(MAX_CANVAS_AGE_SECONDS);
                List<Guid> removals = new List<Guid>();
                foreach (Guid guid in activeCanvases.Keys)
                {
                    // The stroke still being drawn is never swept, even if it has run longer than
                    // the age limit.
                    if ((currentInk != null) && (currentInk.guid == guid))
                    {
                        // Exclude the current canvas.
                        continue;
                    }

                    CanvasEntry entry;
                    // Removals are collected in a list and applied after the loop, because
                    // removing from the dictionary while enumerating its Keys would throw.
                    if (!activeCanvases.TryGetValue(guid, out entry)) continue;

                    if (entry.IsOlderThan(staleTime))
                    {
                        removals.Add(guid);
                    }
                }

                if (removals.Count > 0)
                {
                    Logger.Instance.Log("Removing " + removals.Count + " stale canvas(es).", MessageSeverity.Error);
                }

                foreach (Guid guid in removals)
                {
                    RemoveActiveCanvas(guid);
                }
            }
        }

        /// <summary>
        /// Removes a canvas from our stored data for active canvases. This method does nothing
        /// if the guid is not found.
        /// </summary>
        /// <param name="guid">The guid for the stale canvas.</param>
        private void RemoveActiveCanvas(Guid guid)
        {
            lock (activeCanvases)
            {
                CanvasEntry entry;
                if (activeCanvases.TryGetValue(guid, out entry))
                {
                    // The entry leaves the dictionary straight away, while the canvas itself
                    // leaves the tree only after the fade completes. A repeated acknowledgement or
                    // sweep for the same GUID therefore does nothing.
                    RemoveCanvas(entry.Canvas);
                    activeCanvases.Remove(guid);
                }
            }
        }

        protected void OverlayFrameDispatcherInvoke(Action action)
        {
            if (this.OverlayFrame.Dispatcher.CheckAccess())
            {
                action();
            }
            else
            {
                this.OverlayFrame.Dispatcher.BeginInvoke(action);
            }
        }
    }
}
