using System;
using System.Threading;
using LorlaVan.Shared.ClientMessaging;
using LorlaVan.Shared.Logging;
using LorlaVan.Shared.Messaging;

namespace LorlaVan.Client.RemoteInkClient
{
    /// <summary>
    /// Provides central access to the differing Overlay classes, based on what the user chooses on the clip menu.
    /// </summary>
    internal class OverlayManager
    {
        /// <summary>
        /// The <see cref="Overlay"/> implementing instance currently in use.
        /// </summary>
        private Overlay OverlayAcetate;

        /// <summary>
        /// Gets and sets an EventWaitHandle that when null, indicates that the overlay is operating. 
        /// Setting this property toggles whether another overlay may be started.
        /// </summary>
        private EventWaitHandle OverlayAcetateReady;

        /// <summary>
        /// A Delegate for methods that handle OnAnnotation events.
        /// </summary>
        /// <param name="annotation">The annotation that was made.</param>
        public delegate void OnAnnotationHandler(AnnotationMessage annotation);

        /// <summary>
        /// An event which provides a mechanism for providing internal classes and reacting to annotations.
        /// </summary>
        public event OnAnnotationHandler OnAnnotation;

        /// <summary>
        /// Gets and sets the <see cref="IOverlayController"/> instance being used to control the native side of the overlay.
        /// </summary>
        private IOverlayController OverlayController;

        /// <summary>
        /// Starts an overlay.
        /// </summary>
        /// <param name="overlayController">An object describing the overlayable conversation and other drawing options.</param>
        /// <returns>True if starting succeeded, false if it failed.</returns>
        public bool StartOverlayAsync(IOverlayController overlayController)
        {
            // The controller must be stored before the thread starts, because the overlay
            // constructors on that thread read it.
            this.OverlayController = overlayController;
            // The handle is published through OverlayAcetateReady so the overlay thread can signal
            // it; it is disposed when this block ends, so the field is cleared on every exit path
            // below.
            using (EventWaitHandle overlayAcetateWait = this.OverlayAcetateReady = new AutoResetEvent(false))
            {
                // The overlay window gets its own thread and its own dispatcher, so this call can
                // return while the dialog keeps running.
                Thread thread = new Thread(this.InitializedOverlayWnd);
                // WPF windows need a single-threaded apartment; without STA the window constructor
                // throws.
                thread.SetApartmentState(ApartmentState.STA);
                thread.Name = "Remote Ink Overlay Thread";
                thread.Start();
                // Waits up to 30 seconds (30 * 1000 ms) for the overlay thread to construct the
                // overlay and signal. This only confirms construction, not that the dialog has
                // appeared.
                if (!overlayAcetateWait.WaitOne(30 * 1000))
                {
                    Logger.Instance.Log("Time-out waiting for overlay!", MessageSeverity.Error);
                    // A null handle tells a late overlay thread not to show its dialog, because
                    // its check finds no ready handle.
                    this.OverlayAcetateReady = null;
                    return false;
                }
            }
            this.OverlayAcetateReady = null;
            return true;
        }

        /// <summary>
        ///     Initializes and starts an Overlay object. This method should be called as its own thread.
        /// </summary>
        private void InitializedOverlayWnd()
        {
            try
            {
                Logger.Instance.Log("Starting new overlay");
                // A ClientMode with no case leaves OverlayAcetate at its previous value, or null.
                switch (Config.ClientMode)
                {
                    case ClientMode.Thin:
                        this.OverlayAcetate = new ThinClientOverlay(this.OnAnnotation, OverlayController);
                        Logger.Instance.Log("ThinClientOverlay instantiated");
                        break;
                    case ClientMode.Personal:
                        // Initialize Personal client
                        this.OverlayAcetate = new PersonalClientOverlay(this.OnAnnotation, OverlayController);
                        Logger.Instance.Log("PersonalClient instantiated");
                        break;
                    case ClientMode.Room:
                        this.OverlayAcetate = new SBSDKOverlay(this.OnAnnotation, OverlayController);
                        Logger.Instance.Log("SBSDKOverlay instantiated");
                        break;
                }
                // If the starter has already timed out and cleared the handle, the overlay is
                // built but never shown.
                EventWaitHandle overlayAcetateReady = this.OverlayAcetateReady;
                if (overlayAcetateReady != null)
                {
                    // Signal before ShowDialog, because ShowDialog blocks this thread until the
                    // overlay closes.
                    overlayAcetateReady.Set();
                    // Runs the modal loop that keeps this thread alive; when the loop ends, the
                    // thread exits.
                    this.OverlayAcetate.ShowDialog();
                }
                else
                {
                    Logger.Instance.Log("Cannot display overlay, the acetate is not ready", MessageSeverity.Error);
                }
            }
            catch (InvalidOperationException ex)
            {
                // Only InvalidOperationException is caught here; any other exception ends the
                // overlay thread unhandled.
                Logger.Instance.Log("unable to show overlay", ex, MessageSeverity.Error);
            }
        }

        /// <summary>
        /// Closes an overlay.
        /// </summary>
        public bool StopOverlaySync()
        {
            // Returns false when no overlay has been started, so callers can tell that nothing was
            // stopped.
            if (this.OverlayAcetate == null)
            {
                return false;
            }

            try
            {
                Logger.Instance.Log("Closing an overlay");
                // When the caller is already on the overlay thread, the window can be closed
                // directly.
                if (this.OverlayAcetate.Dispatcher.CheckAccess())
                {
                    this.OverlayAcetate.Detach();
                    this.OverlayAcetate.Close();
                }
                else
                {
                    // Invoke blocks until Detach has finished on the overlay thread, so toolbar
                    // and SDK cleanup happen before that dispatcher shuts down.
                    OverlayAcetate.Dispatcher.Invoke(new Action(() =>
                    {
                        this.OverlayAcetate.Detach();

                    }));
                    // Shutting down the dispatcher ends the overlay thread's message loop instead
                    // of calling Close from another thread.
                    this.OverlayAcetate.Dispatcher.InvokeShutdown();
                }
                // The closed overlay is let go, so later calls skip it and a repeat stop gives false.
                this.OverlayAcetate = null;
            }
            catch (InvalidOperationException ex)
            {
                Logger.Instance.Log("Unable to stop overlay", ex, MessageSeverity.Error);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Issues a message box on the overlay.
        /// </summary>
        /// <param name="messageBoxText">The text to show in the message box.</param>
        /// <param name="caption">The caption for the message box.</param>
        public void IssueMessageBox(string messageBoxText, string caption)
        {
            if (this.OverlayAcetate != null)
            {
                //Issue the message box to the overlay
                this.OverlayAcetate.IssueMessageBox(messageBoxText, caption);
            }
        }

        /// <summary>
        /// Handles incoming ClientMessagingMessages from the server
        /// </summary>
        /// <param name="remoteMessage">The <see cref="IRemoteMessage"/> instance to handle.</param>
        public void HandleMessage(IRemoteMessage remoteMessage)
        {
            if (this.OverlayAcetate != null)
            {
                this.OverlayAcetate.HandleMessage(remoteMessage);
            }
        }

        /// <summary>
        /// Enables or disables the overlay features.
        /// </summary>
        /// <param name="enabled">True if overlay features should be enabled.</param>
        /// <param name="isError">True if the reasons for disabling the overlay is an error.</param>
        /// <param name="disabledMessage">A message describing why the overlay was disabled.</param>
        public void SetEnabled(bool enabled, bool isError, string disabledMessage)
        {
            if (this.OverlayAcetate != null)
            {
                this.OverlayAcetate.SetEnabled(enabled, isError, disabledMessage);
            }
        }

    }
}
