using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Resources;
using System.Runtime.CompilerServices;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Threading;
using Microsoft.Lync.Model;
using Microsoft.Win32;
using Smart.ConnectorForLync.Shared;
using LorlaVan.Client.InteropSBSDK;
using LorlaVan.Client.RemoteInkClient;
using LorlaVan.Shared;
using LorlaVan.Shared.InteropWin32;
using LorlaVan.Shared.Logging;
using Point = System.Windows.Point;
using Rectangle = System.Drawing.Rectangle;


namespace LorlaVan.Client.RemoteInkClient
{
	internal class SBSDKOverlay : Overlay
	{
		private SBSDKEvents sbsdkEvents;

		public SBSDKOverlay(OverlayManager.OnAnnotationHandler OnAnnotation, IOverlayController OverlayController) : base(OnAnnotation, OverlayController)
		{
		}

		protected override void Overlay_Loaded(object sender, RoutedEventArgs e)
		{
			base.Overlay_Loaded(sender, e);
			if (sbsdkEvents != null)
			{
				return;
			}
			sbsdkEvents = new SBSDKEvents();
			if (!sbsdkEvents.TryInit())
			{
				Logger.Instance.Log("Failed to initialize the SBSDK interface", MessageSeverity.Error);
				sbsdkEvents.Dispose();
				sbsdkEvents = null;
				return;
			}
			if (sbsdkEvents.IsSBSDKLoaded())
			{
				sbsdkEvents.OnXYDown += OnSBSDKXYDown;
				sbsdkEvents.OnXYUp += OnPenUp;
				sbsdkEvents.OnXYMove += OnPenMove;
				sbsdkEvents.OnToolChange += OnSBSDKToolChange;
				sbsdkEvents.AttachWindow((OverlayController != null) ? OverlayController.TargetWindowHandle : windowHandle, windowHandle, true);
			}
		}

		public override void SetEnabled(bool enabled, bool isError, string disabledMessage)
		{
			base.SetEnabled(enabled, isError, disabledMessage);
			this.OverlayFrameDispatcherInvoke(new Action(delegate
			{
				MessageText.Content = disabledMessage;
				MessageText.Background = Brushes.LightGray;
				MessageText.Foreground = isError ? Brushes.Red : Brushes.Black;
			}));
		}

		public override void Detach()
		{
			base.Detach();
			DetachWndFromSBSDK();
		}

		protected void OnSBSDKXYDown(DrawingTool tool, int x, int y)
		{
			OnPenDown(tool, x, y, !MouseAware);
		}

		private void OnSBSDKToolChange(DrawingTool newTool)
		{
			if (newTool.Source == ToolSource.TOOLSOURCE_SMARTBOARD)
			{
				if (newTool.Type != DrawingToolType.SELECTION)
				{
					currentTool = newTool;
					MouseAware = true;
				}
				else
				{
					currentTool = null;
					MouseAware = false;
				}
			}
		}

		private bool DetachWndFromSBSDK()
		{
			if (sbsdkEvents == null)
			{
				return false;
			}
			bool result = false;
			if (sbsdkEvents.IsSBSDKLoaded())
			{
				sbsdkEvents.OnToolChange -= OnSBSDKToolChange;
				sbsdkEvents.OnXYDown -= OnSBSDKXYDown;
				sbsdkEvents.OnXYUp -= OnPenUp;
				sbsdkEvents.OnXYMove -= OnPenMove;
				if (!sbsdkEvents.DetachWindow())
				{
					Logger.Instance.Log("Failed to detach window from SBSDK, possibly a memory leak", MessageSeverity.Debug);
				}
				else
				{
					result = true;
				}
				sbsdkEvents.Dispose();
				sbsdkEvents = null;
			}
			else
			{
				// An SDK that is not loaded was never attached, but is disposed all the same.
				sbsdkEvents.Dispose();
				sbsdkEvents = null;
			}
			return result;
		}
	}
	public class ThicknessButtonBase : Button, INotifyPropertyChanged
	{
		public delegate void ThicknessSelectedHandler(ThicknessButtonBase sender);

		public static readonly DependencyProperty IsSelectedProperty = DependencyProperty.RegisterAttached("IsSelected", typeof(bool), typeof(ThicknessButtonBase));

		public static readonly DependencyProperty ThicknessProperty = DependencyProperty.RegisterAttached("Thickness", typeof(int), typeof(ThicknessButtonBase));

		public bool IsSelected
		{
			get
			{
				return (bool)GetValue(IsSelectedProperty);
			}
			set
			{
				SetValue(IsSelectedProperty, value);
			}
		}

		public int Thickness
		{
			get
			{
				return (int)GetValue(ThicknessProperty);
			}
			set
			{
				SetValue(ThicknessProperty, value);
			}
		}

		public event ThicknessSelectedHandler ThicknessSelected;

		public event PropertyChangedEventHandler PropertyChanged;

		protected void OnPropertyChanged(string name)
		{
			if (this.PropertyChanged != null)
			{
				this.PropertyChanged(this, new PropertyChangedEventArgs(name));
			}
		}

		protected void OnCompletedClick()
		{
			if (this.ThicknessSelected != null)
			{
				this.ThicknessSelected(this);
			}
		}

		protected override void OnClick()
		{
			base.OnClick();
			OnCompletedClick();
		}
	}
	internal partial class ThinClientToolbar : Window
	{
		public delegate void OnPenToolSelectedEventHandler(Color? color, int width);

		public delegate void OnSelectToolSelectedEventHandler();

		public delegate void OnEraserToolSelectedEventHandler(int width);

		public delegate void OnHighlighterToolSelectedEventHandler(Color? color, int width);

		private const double TOOL_FLYOUT_TIMEOUT = 8000.0;

		private const double OPACITY_WHEN_MOVEABLE = 0.9;

		private const int ERASER_THICKNESS = 50;

		public event OnPenToolSelectedEventHandler OnPenTool;

		public event OnSelectToolSelectedEventHandler OnSelectTool;

		public event OnEraserToolSelectedEventHandler OnEraserTool;

		public event OnHighlighterToolSelectedEventHandler OnHighlighterTool;

		private StrokeStyleWindowBase toolFlyoutWindow;

		private PenStyleWindow penFlyoutWindow;

		private HighlighterStyleWindow highlightFlyoutWindow;

		private bool isDragging;

		private Rectangle? draggableArea = null;

		private Point? dragStartPoint = null;

		public ThinClientToolbar()
		{
			InitializeComponent();
			Closing += ThinClientToolbar_Closing;
			Loaded += ThinClientToolbar_Loaded;
			MouseLeftButtonUp += ThinClientToolbar_MouseLeftButtonUp;
			MouseMove += ThinClientToolbar_MouseMove;
		}

		private void ThinClientToolbar_Loaded(object sender, RoutedEventArgs e)
		{
			WindowInteropHelper windowInteropHelper = new WindowInteropHelper(this);
			if (WindowUtils.RemoveFromAltTabList(windowInteropHelper.Handle) == IntPtr.Zero)
			{
				Logger.Instance.Log("Unable to remove toolbar window from alt-tab list", MessageSeverity.Debug);
			}
			if (RegistryHelper.GetClientType() == ClientType.SRS)
			{
				Help_Bttn.Visibility = Visibility.Collapsed;
			}
			penFlyoutWindow = new PenStyleWindow();
			penFlyoutWindow.OnPenStyleChanged += OnPenStyleChangedEventHandler;
			penFlyoutWindow.Visibility = Visibility.Collapsed;
			highlightFlyoutWindow = new HighlighterStyleWindow();
			highlightFlyoutWindow.OnPenStyleChanged += OnHighlightPenChangedEventHandler;
			highlightFlyoutWindow.Visibility = Visibility.Collapsed;
		}

		private void ThinClientToolbar_Closing(object sender, CancelEventArgs e)
		{
			if (penFlyoutWindow != null)
			{
				penFlyoutWindow.OnPenStyleChanged -= OnPenStyleChangedEventHandler;
				penFlyoutWindow.Close();
				penFlyoutWindow = null;
			}
			if (highlightFlyoutWindow != null)
			{
				highlightFlyoutWindow.OnPenStyleChanged -= OnHighlightPenChangedEventHandler;
				highlightFlyoutWindow.Close();
				highlightFlyoutWindow = null;
			}
		}

		public bool IsMoveable
		{
			get
			{
				return gripperImage.IsVisible;
			}
			set
			{
				Visibility visibility = Visibility.Collapsed;
				double opacity = 1.0;
				if (value)
				{
					visibility = Visibility.Visible;
					opacity = OPACITY_WHEN_MOVEABLE;
				}
				gripperImage.Visibility = visibility;
				Opacity = opacity;
			}
		}

		public Rectangle? DraggableArea
		{
			get
			{
				return draggableArea;
			}
			set
			{
				draggableArea = value;
				RepositionIfNecessary();
			}
		}

		protected void RepositionIfNecessary()
		{
			if (!DraggableArea.HasValue)
			{
				return;
			}
			Rectangle area = DraggableArea.Value;
			if (Left < area.Left)
			{
				Left = area.Left;
			}
			else if (Left + Width > area.Right)
			{
				Left -= Left + Width - area.Right;
			}
			if (Top < area.Top)
			{
				Top = area.Top;
			}
			else if (Top + Height > area.Bottom)
			{
				Top -= Top + Height - area.Bottom;
			}
		}

		public void DisableAllButtons(string disabledMessage, bool isError)
		{
			control_grid.IsEnabled = false;
			disabled_text.Text = disabledMessage;
			if (isError)
			{
				disabled_text.Foreground = Brushes.Red;
				errorImage.Visibility = Visibility.Visible;
				infoImage.Visibility = Visibility.Collapsed;
			}
			else
			{
				disabled_text.Foreground = Brushes.Black;
				errorImage.Visibility = Visibility.Collapsed;
				infoImage.Visibility = Visibility.Visible;
			}
			disabled_grid.Visibility = Visibility.Visible;
			Tools.Visibility = Visibility.Hidden;
			Select_Tool_Click(null, null);
		}

		public void EnableAllButtons()
		{
			control_grid.IsEnabled = true;
			disabled_grid.Visibility = Visibility.Hidden;
			Tools.Visibility = Visibility.Visible;
		}

		private void Select_Tool_Click(object sender, RoutedEventArgs e)
		{
			HideToolFlyout();
			if (this.OnSelectTool != null)
			{
				this.OnSelectTool();
			}
		}

		private void Pen_Tool_Click(object sender, RoutedEventArgs e)
		{
			if (penFlyoutWindow.IsVisible)
			{
				HideToolFlyout();
				return;
			}
			ShowToolFlyout(penFlyoutWindow, Pen_Bttn);
			if (this.OnPenTool != null)
			{
				this.OnPenTool(toolFlyoutWindow.StrokeColor, toolFlyoutWindow.StrokeWidth);
			}
		}

		private void Erase_Tool_Click(object sender, RoutedEventArgs e)
		{
			HideToolFlyout();
			if (this.OnEraserTool != null)
			{
				this.OnEraserTool(ERASER_THICKNESS);
			}
		}

		private void Highlight_Tool_Click(object sender, RoutedEventArgs e)
		{
			if (highlightFlyoutWindow.IsVisible)
			{
				HideToolFlyout();
				return;
			}
			ShowToolFlyout(highlightFlyoutWindow, Highlight_Bttn);
			if (this.OnHighlighterTool != null)
			{
				this.OnHighlighterTool(toolFlyoutWindow.StrokeColor, toolFlyoutWindow.StrokeWidth);
			}
		}

		private void Help_Bttn_Click(object sender, RoutedEventArgs e)
		{
			HideToolFlyout();
			string localeCode = Localization.Instance.GetLocaleCode();
			Process.Start(string.Format("http://onlinehelp.example/redirect/?lang={0}&project=meetingprope&version=1_3&system=windows&context=RemoteInk", localeCode));
		}

		private void gripper_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			isDragging = CaptureMouse();
			if (isDragging)
			{
				dragStartPoint = PointToScreen(e.GetPosition(this));
				HideToolFlyout();
			}
		}

		private void ThinClientToolbar_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			if (isDragging)
			{
				ReleaseMouseCapture();
				isDragging = false;
			}
		}

		private void ThinClientToolbar_MouseMove(object sender, MouseEventArgs e)
		{
			if (!isDragging)
			{
				return;
			}
			Point point = PointToScreen(e.GetPosition(this));
			if (DraggableArea.HasValue)
			{
				Rectangle area = DraggableArea.Value;
				double deltaX = point.X - dragStartPoint.Value.X;
				double deltaY = point.Y - dragStartPoint.Value.Y;
				double newLeft = Left + deltaX;
				double newTop = Top + deltaY;
				if (newLeft < area.Left)
				{
					newLeft = area.Left;
				}
				else if (newLeft + Width > area.Right)
				{
					newLeft -= newLeft + Width - area.Right;
				}
				if (newTop < area.Top)
				{
					newTop = area.Top;
				}
				else if (newTop + Height > area.Bottom)
				{
					newTop -= newTop + Height - area.Bottom;
				}
				Left = newLeft;
				Top = newTop;
				dragStartPoint = point;
			}
		}

		private void OnPenStyleChangedEventHandler(Color? color, int width)
		{
			if (this.OnPenTool != null)
			{
				this.OnPenTool(toolFlyoutWindow.StrokeColor, toolFlyoutWindow.StrokeWidth);
			}
		}

		private void OnHighlightPenChangedEventHandler(Color? color, int width)
		{
			if (this.OnHighlighterTool != null)
			{
				this.OnHighlighterTool(toolFlyoutWindow.StrokeColor, toolFlyoutWindow.StrokeWidth);
			}
		}

		public void HideToolFlyout()
		{
			if (toolFlyoutWindow != null)
			{
				toolFlyoutWindow.StopAutoHideTimer();
				toolFlyoutWindow.Visibility = Visibility.Collapsed;
				toolFlyoutWindow = null;
			}
		}

		private void ShowToolFlyout(StrokeStyleWindowBase wnd, Button bttn)
		{
			if (wnd == null)
			{
				return;
			}
			if (wnd == toolFlyoutWindow && toolFlyoutWindow.IsVisible)
			{
				toolFlyoutWindow.ResetAutoTimer();
				return;
			}
			HideToolFlyout();
			toolFlyoutWindow = wnd;
			toolFlyoutWindow.Show(TOOL_FLYOUT_TIMEOUT);
			Point bottomPoint = bttn.PointToScreen(new Point(bttn.Width - 7.0, bttn.Height - 5.0));
			Point topPoint = bttn.PointToScreen(new Point(bttn.Width - 7.0, 5.0));
			toolFlyoutWindow.PositionBelowOrAbove(bottomPoint, topPoint);
		}

		public void ChangeTool(DrawingTool newTool)
		{
			if (newTool.Type == DrawingToolType.PEN)
			{
				penFlyoutWindow.ChangePen(newTool);
			}
			else if (newTool.Type == DrawingToolType.SELECTION)
			{
				Select_Tool_Click(null, null);
			}
			else if (newTool.Type == DrawingToolType.ERASER)
			{
				Erase_Tool_Click(null, null);
			}
		}
	}
	[DebuggerNonUserCode]
	[GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
	public class Resources
	{
		private static ResourceManager resourceMan;

		private static CultureInfo resourceCulture;

		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public static ResourceManager ResourceManager
		{
			get
			{
				if (object.ReferenceEquals(resourceMan, null))
				{
					resourceMan = new ResourceManager("RemoteInkClient.Properties.Resources", typeof(Resources).Assembly);
				}
				return resourceMan;
			}
		}

		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public static CultureInfo Culture
		{
			get
			{
				return resourceCulture;
			}
			set
			{
				resourceCulture = value;
			}
		}

		public static string CancelButtonLabel
		{
			get
			{
				return ResourceManager.GetString("CancelButtonLabel", resourceCulture);
			}
		}

		public static string OkButtonLabel
		{
			get
			{
				return ResourceManager.GetString("OkButtonLabel", resourceCulture);
			}
		}

		public static string PortLabel
		{
			get
			{
				return ResourceManager.GetString("PortLabel", resourceCulture);
			}
		}

		public static string RemoteInkUnavailableMessageBoxTitle
		{
			get
			{
				return ResourceManager.GetString("RemoteInkUnavailableMessageBoxTitle", resourceCulture);
			}
		}

		public static string ServerLabel
		{
			get
			{
				return ResourceManager.GetString("ServerLabel", resourceCulture);
			}
		}

		public static string ServerNameDefault
		{
			get
			{
				return ResourceManager.GetString("ServerNameDefault", resourceCulture);
			}
		}

		public static string ServerPromptActionText
		{
			get
			{
				return ResourceManager.GetString("ServerPromptActionText", resourceCulture);
			}
		}

		public static string ServerPromptSymptomText
		{
			get
			{
				return ResourceManager.GetString("ServerPromptSymptomText", resourceCulture);
			}
		}

		internal Resources()
		{
		}
	}
	public class OutOfLicensesException : Exception
	{
		public OutOfLicensesException()
		{
		}
	}
	internal class CacheServerFinder : IServerFinder, IServerFinderCache
	{
		public IServerFinder Fallback
		{
			get;
			set;
		}

        public EndpointAddress Find()
        {
            EndpointAddress result = null;
            if (Config.CacheServiceInfo)
            {
                string serviceInfo = Config.ServiceInfo;
                if (serviceInfo != null && serviceInfo.Length > 0)
                {
                    result = new EndpointAddress(serviceInfo);
                }
                if (result != null)
                {
                    Logger.Instance.Log(string.Format("Discovered service {0} in Cache", result.Uri.ToString()), MessageSeverity.Informational);
                }
            }
            return result;
        }

        public void Cache(EndpointAddress serverAddress)
        {
            if (Config.CacheServiceInfo)
            {
                Config.ServiceInfo = ((serverAddress != null) ? serverAddress.Uri.ToString() : "");
            }
        }
    }
}
