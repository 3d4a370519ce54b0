using System;
using System.Windows;
using System.Windows.Media;
using LorlaVan.Client.InteropSBSDK;
using LorlaVan.Shared.Logging;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Linq;

namespace LorlaVan.Client.RemoteInkClient
{
    /// <summary>
    /// Provides an Overlay interface for Personal clients.
    /// </summary>
    internal class PersonalClientOverlay : ThinClientOverlay
    {
        //Interop and Overlay instance variables
        /// <summary>
        /// The <see cref="SBSDKEvents"/> interface used to handle SBSDK events like switching tools or manipulating the window.
        /// </summary>
        SBSDKEvents sbsdkEvents;

        public PersonalClientOverlay(OverlayManager.OnAnnotationHandler OnAnnotation, IOverlayController OverlayController)
            : base(OnAnnotation, OverlayController)
        {
        }


        /// <summary>
        /// When the overlay is loaded, attempt to attach overlay events to the various sources (i.e., the mouse or the SDK
        /// for SBM devices.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The arguments for the Loaded event.</param>
        protected override void Overlay_Loaded(object sender, RoutedEventArgs e)
        {
            base.Overlay_Loaded(sender, e);

            // Runs the SDK setup only once, even if Loaded is raised again.
            if (sbsdkEvents == null)
            {
                sbsdkEvents = new SBSDKEvents();
                // If initialisation fails, the SDK object is disposed and set to null, and the
                // overlay carries on with just the mouse and toolbar.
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

                    // Attaches to the shared target window when a controller exists, and otherwise
                    // to the overlay window itself.
                    sbsdkEvents.AttachWindow(OverlayController != null ? OverlayController.TargetWindowHandle : windowHandle, windowHandle,
                        true);
                }
            }
        }

        /// <summary>
        /// When the overlay is disabled or enabled, update the UI and state of the various other UI elements.
        /// </summary>
        /// <param name="enabled">True if the overlay is enabled, false if disabled.</param>
        /// <param name="isError">True if the overlay is in an error state, false otherwise.</param>
        /// <param name="disabledMessage">The message to show if the class is disabled.</param>
        public override void SetEnabled(bool enabled, bool isError, string disabledMessage)
        {
            base.SetEnabled(enabled, isError, disabledMessage);
            // The message text is updated on every call, including when enabling, with the given
            // message, which may be empty.
            this.OverlayFrameDispatcherInvoke(new Action(() =>
                                                         {
                                                             MessageText.Content = disabledMessage;
                                                             MessageText.Background = Brushes.LightGray;
                                                             MessageText.Foreground = (isError ? Brushes.Red : Brushes.Black);
                                                         }
                                                     ));            
        }

        /// <summary>
        /// Detach the overlay events that were connected to control drawing and other events
        /// in the GUI.
        /// </summary>
        public override void Detach()
        {
            base.Detach();
            // SDK detach runs after the toolbar is torn down; it does nothing when the SDK was
            // never attached.
            DetachWndFromSBSDK();
        }

        #region SBSDK Event Handlers
        /// <summary>
        /// Fired when the user touches the device while using SBM writing
        /// </summary>
        /// <param name="tool">The tool reported by the device.</param>
        /// <param name="x">X location of touch in pixels</param>
        /// <param name="y">Y location of touch in pixels</param>
        protected void OnSBSDKXYDown(DrawingTool tool, int x, int y)
        {
            // Uses the overlay's current tool, not the tool the device reports; the last argument
            // is true only when the overlay is not responding to the mouse.
            this.OnPenDown(this.currentTool, x, y, !this.MouseAware);//if it IsMouseAware, this click is a baby click, not a real one.
        }

        /// <summary>
        /// Fired when the user has changed the SBSDK tool (eraser, pen, highlight or select)
        /// </summary>
        /// <param name="newTool">The tool the user has switched to.</param>
        private void OnSBSDKToolChange(DrawingTool newTool)
        {
            // Tool types without a case here do not change the overlay mode, but they are still
            // passed to the toolbar.
            switch (newTool.Type)
            {
                case DrawingToolType.SELECTION:
                    OnStartSelectTool();
                    break;
                case DrawingToolType.PEN:
                    OnStartPenTool(newTool.StrokeColor, newTool.StrokeWidth);
                    break;
                case DrawingToolType.ERASER:
                    OnStartEraserTool(newTool.StrokeWidth);
                    break;
                case DrawingToolType.HIGHLIGHTER:
                    OnStartHighlighterTool(newTool.StrokeColor, newTool.StrokeWidth);
                    break;
            }
            // Passes the device's choice to the toolbar so the toolbar UI matches the pen tray.
            this.toolBar.ChangeTool(newTool);
        }
        #endregion

        #region Helper Methods
        /// <summary>
        /// Detaches any attached events and routines from the SBM SDK
        /// </summary>
        /// <returns>True if the window was detached from the SDK.</returns>
        private bool DetachWndFromSBSDK()
        {
            bool retVal = false;
            if (sbsdkEvents != null && sbsdkEvents.IsSBSDKLoaded())
            {
                // Handlers are removed before the window is detached so no device event arrives on
                // a half-detached overlay.
                sbsdkEvents.OnToolChange -= OnSBSDKToolChange;
                sbsdkEvents.OnXYDown -= OnSBSDKXYDown;
                sbsdkEvents.OnXYUp -= OnPenUp;
                sbsdkEvents.OnXYMove -= OnPenMove;

                if (!sbsdkEvents.DetachWindow())
                {
                    Logger.Instance.Log("Failed to detach window from SBSDK, possibly a memory leak", MessageSeverity.Informational);
                }
                else
                {
                    retVal = true;
                }
                // The SDK object is disposed even if detaching fails.
                sbsdkEvents.Dispose();
                sbsdkEvents = null;
            }
            else if (sbsdkEvents != null)
            {
                // An SDK that is not loaded was never attached, but is disposed all the same.
                sbsdkEvents.Dispose();
                sbsdkEvents = null;
            }
            return retVal;
        }
        #endregion
    }
}
