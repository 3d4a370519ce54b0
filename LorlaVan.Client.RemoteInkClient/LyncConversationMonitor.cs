/*
 * Watches one Lync conversation, decides whether the local user is hosting a screen share, viewing
 * one, or neither, and keeps a matching conference participant (host or viewer) alive for that
 * state. Conversation property changes, application-sharing participation changes, display-setting
 * changes and conversation-window moves only signal the monitor thread through
 * InvalidateSharingState. The thread's OnUpdate callback then runs UpdateSharingState, which does
 * the comparison and rebuilds the participant. Subclasses supply the state calculation, the
 * viewer's overlay controller and the sharing-bar lookup. TryInitialize must succeed before any
 * update runs, and Dispose removes the handlers it added.
 */
using System;
using System.Drawing;
using System.Security.Authentication;
using System.Threading;

using Microsoft.Lync.Model;
using Microsoft.Lync.Model.Conversation;
using Microsoft.Lync.Model.Conversation.Sharing;
using Microsoft.Win32;

using LorlaVan.Shared.InteropWin32;
using LorlaVan.Shared.Logging;


namespace LorlaVan.Client.RemoteInkClient
{
    /// <summary>
    /// Implementations of a monitor for a specific Lync Conversation, providing notification of
    /// state change and other information as needed.
    /// </summary>
    internal abstract class LyncConversationMonitor : IDisposable
    {
        /// <summary>
        /// HOSTING comes from a local desktop or window share and carries screen bounds; VIEWING
        /// comes from an active share whose stage is visible in the conversation window.
        /// </summary>
        protected enum SharingState { NOT_SHARING, SHARING_VIEWING, SHARING_HOSTING }

        /// <summary>
        /// Starting budget of participant initialization attempts, restored whenever the sharing
        /// modality enters Listening or Active.
        /// </summary>
        private const int maxParticipantInitRetries = 3;

        internal Conversation Conversation;
        private IConferenceParticipant ConferenceParticipant;

        /////////////////
        // Display Monitoring
        private WindowLocationMonitor LyncConvWindowMonitor;
        /// <summary>
        /// Bounds the current host was built for; Empty unless hosting. Fresh bounds are compared
        /// against this so a resized or extended share rebuilds the host.
        /// </summary>
        private Rectangle CurrentSharingBounds = Rectangle.Empty;

        /////////////////
        // Dialog Boxes
        private bool showCredentialsRequiredDialog = true;
        /// <summary>
        /// Each of these three flags lets its dialog appear at most once for the lifetime of this
        /// monitor.
        /// </summary>
        private bool showOutOfLicensesDialog = true;
        private bool showGenericErrorDialog = true;
        /// <summary>
        /// Unlike the other dialog flags, this one is cleared again when sharing returns to a
        /// single desktop or window, or to nothing, so a later unsupported share warns again.
        /// </summary>
        private bool applicationSharingWarningShown = false;
        private int _participantInitRetryCount = maxParticipantInitRetries;
        
        /// <summary>
        /// This controls the number of times we attempt to initialize a conference.
        /// This affects whether or not we poll on a periodic timer.
        /// </summary>
        private int ParticipantInitRetryCount
        {
            // Reaching zero or below turns off the periodic check timer, so the thread stops
            // re-evaluating on its own until a Listening or Active participation change turns it
            // back on.
            set
            {
                _participantInitRetryCount = value;
                if (value <= 0)
                {
                    lyncMonitorThread.SetPeriodCheckTimerEnabled(false);
                }
            }

            get
            {
                return _participantInitRetryCount;
            }
        }

        /// <summary>
        /// State last acted on; UpdateSharingState returns early when a new evaluation matches it.
        /// </summary>
        private SharingState CurrentSharingState;
        /////////////////////////
        // Threads
        private LyncMonitorThread lyncMonitorThread;
        /// <summary>
        /// Identifier the current participant belongs to. It starts null, so the first update
        /// always counts as a switch, even when the identifier is empty.
        /// </summary>
        private string currentConferenceIdentifier;
        /// <summary>
        /// Stays null when the self URI does not split into exactly two parts, which makes
        /// TryInitialize fail.
        /// </summary>
        private string ConfDomain;
        protected IWindowInterop WinInterop;

        private string ConferenceIdentifier
        {
            get
            {
                // ConversationKeyId is tried before ConversationID; the first one present with a
                // non-null value and a non-empty string form wins, otherwise the empty string is
                // returned.
                ConversationProperty[] contextTags =
                {
                    ConversationProperty.ConversationKeyId,
                    ConversationProperty.ConversationID
                };

                foreach (ConversationProperty tag in contextTags)
                {
                    object contextValue;
                    if (Conversation.Properties.TryGetValue(tag, out contextValue))
                    {
                        if (contextValue != null)
                        {
                            string contextString = contextValue.ToString();
                            if (contextString != "")
                            {
                                return contextString;
                            }
                        }
                    }
                }
                return "";
            }
        }


        /* ~~~~~~~~~~~~~~
         * Implementation
         */
        public LyncConversationMonitor(Conversation conversation)
        {
            this.Conversation = conversation;

            if (Conversation != null)
            {
                // A URI shaped like name@domain splits into two parts and yields domain; a URI
                // with no '@' or more than one leaves ConfDomain null.
                string[] domainparts = this.Conversation.SelfParticipant.Contact.Uri.Split('@');
                
                if (domainparts.Length == 2)
                {
                    ConfDomain = domainparts[1];
                }
                else
                {
                    Logger.Instance.Log(String.Format("Failed to parse domain from participant URI '{0}'", Conversation.SelfParticipant.Contact.Uri), MessageSeverity.Error);
                }

                Logger.Instance.Log(String.Format("New LyncConversationMonitor.  Lync Domain '{0}'", ConfDomain), MessageSeverity.Informational);
            }

            // Created even for a null conversation, since the subclasses' window lookups and
            // SharedBounds go through it.
            WinInterop = new WindowInterop();
        }
        ~LyncConversationMonitor()
        {
            // Only the disposing path releases anything, so a finalizer run alone does no cleanup.
            Dispose(false);
        }
        public void Dispose()
        {
            Logger.Instance.Log("An instance of LyncConversationMonitor is being disposed.", MessageSeverity.Informational);
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The field is cleared before the thread is disposed, so InvalidateSharingState
                // calls made from here on do nothing.
                var monitorThread = this.lyncMonitorThread;
                this.lyncMonitorThread = null;
                if (monitorThread != null)
                {
                    monitorThread.OnUpdate -= UpdateSharingState;
                    monitorThread.Dispose();
                    monitorThread = null;
                }

                DisposeLyncConvWindowMonitor();

                if (this.Conversation != null)
                {
                    this.Conversation.PropertyChanged -= PropertyChanged;
                    // Looked up with 'as', so unhooking is skipped when the modality is absent or
                    // of another type.
                    ApplicationSharingModality m = this.Conversation.Modalities[ModalityTypes.ApplicationSharing] as ApplicationSharingModality;
                    if (m != null)
                    {
                        m.LocalSharedResourcesChanged -= WarningDialogBoxMonitor;
                        m.ParticipationStateChanged -= ApplicationSharingModality_ParticipationStateChanged;
                    }
                    this.Conversation = null;
                }

                SystemEvents.DisplaySettingsChanged -= DisplaySettingsChanged;

                DisposeConferenceParticipant();
            }
        }

        public bool TryInitialize()
        {
            // Nothing is hooked when this returns false, so a failed monitor needs no event
            // cleanup.
            if (Conversation == null || ConfDomain == null)
            {
                return false;
            }

            lyncMonitorThread = new LyncMonitorThread();
            if (!lyncMonitorThread.TryInitialize("LorlaVan Lync Monitor Thread"))
            {
                return false;
            }
            
            // UpdateSharingState runs only through this callback, on the monitor thread.
            lyncMonitorThread.OnUpdate += UpdateSharingState;
            
            Conversation.PropertyChanged += PropertyChanged;
            ApplicationSharingModality m = this.Conversation.Modalities[ModalityTypes.ApplicationSharing] as ApplicationSharingModality;
            m.LocalSharedResourcesChanged += WarningDialogBoxMonitor;
            m.ParticipationStateChanged += ApplicationSharingModality_ParticipationStateChanged;
            
            SystemEvents.DisplaySettingsChanged += DisplaySettingsChanged;

            // Queues a first evaluation so a share already in progress is picked up without
            // waiting for an event.
            InvalidateSharingState();
            return true;
        }

        private void ApplicationSharingModality_ParticipationStateChanged(object sender, ParticipationStateChangedEventArgs e)
        {
            // Detect when the other user has stopped sharing
            IConferenceParticipant participant = this.ConferenceParticipant;
            if (e.NewState == ParticipationState.Disabled && participant != null)
            {
                // Only a Disabled state is passed on to the participant held at that moment;
                // reading the field into a local keeps the null check and the call on the same
                // object.
                participant.SetTerminationPending();
            }

            // Detect when sharing starts and try and initiate a conference
            if (e.NewState == ParticipationState.Listening
                || e.NewState == ParticipationState.Active)
            {
                // A new share restores the full retry budget and restarts periodic checks, even
                // after earlier failures disabled the timer.
                ParticipantInitRetryCount = maxParticipantInitRetries;
                lyncMonitorThread.SetPeriodCheckTimerEnabled(true);
            }
        }

        /// <summary>
        /// Warn user only if multiple resources are being shared.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void WarningDialogBoxMonitor(object sender, LocalSharedResourcesChangedEventArgs e)
        {
            // Example: sharing one window keeps quiet; adding a second resource makes the count 2
            // and warns once; dropping back to one window clears the flag so the next bad share
            // warns again.
            int numSharedResources = e.ResourceList.Count;
            if (numSharedResources > 1) // More than one
            {
                ShowWarningDialogIfNotShown();
            }
            else if (numSharedResources == 1) // One
            {
                SharingResource sr = e.ResourceList[0];
                if (sr.Type != SharingResourceType.Desktop
                && sr.Type != SharingResourceType.Window)
                {
                    ShowWarningDialogIfNotShown();
                }
                else
                {
                    applicationSharingWarningShown = false;
                }
            }
            else
            {
                applicationSharingWarningShown = false; // don't care if it's not shown, it only matters when we're trying to show
            }
        }

        private void ShowWarningDialogIfNotShown()
        {
            if (!applicationSharingWarningShown)
            {
                applicationSharingWarningShown = true;
                UIHelper.IssueMessageBox(StringConstants.NOT_DESKTOP_SHARING_ERROR, StringConstants.WARNING_MB_TITLE);
            }
        }

        private void DisplaySettingsChanged(object sender, EventArgs e)
        {
            Logger.Instance.Log("Display resolution changed", MessageSeverity.Informational);

            InvalidateSharingState();
        }

        private void PropertyChanged(object source, ConversationPropertyChangedEventArgs data)
        {
            // Conversation property changes, display changes and window moves all funnel into the
            // same deferred re-evaluation.
            InvalidateSharingState();
        }
        private void ConversationWindowLocationChanged()
        {
            InvalidateSharingState();
        }

        private void UpdateSharingState()
        {
            // A terminated or detached conversation is left untouched, keeping whatever
            // participant exists until disposal.
            if (Conversation == null || Conversation.State == ConversationState.Terminated)
            {
                return;
            }

            SharingState newSharingState = CalculateSharingState();
            Rectangle newSharingBounds = Rectangle.Empty;

            string conferenceIdentifier = this.ConferenceIdentifier;
            // A new identifier means a different conference, so the old participant is dropped and
            // the state reset to NOT_SHARING, which makes any current share look new to the
            // comparison below.
            if (conferenceIdentifier != currentConferenceIdentifier)
            {
                Logger.Instance.Log(String.Format("Conference identifier switches from '{0}' to '{1}'.", currentConferenceIdentifier ?? "null", conferenceIdentifier), MessageSeverity.Informational);

                DisposeConferenceParticipant();
                CurrentSharingState = SharingState.NOT_SHARING;
                CurrentSharingBounds = Rectangle.Empty;
                currentConferenceIdentifier = conferenceIdentifier;
            }


            bool isSharing = (newSharingState != SharingState.NOT_SHARING);
            // Without an identifier this only logs; no bounds are measured and no window monitor
            // is started.
            if (isSharing && (conferenceIdentifier == ""))
            {
                Logger.Instance.Log("Unable to determine unique identifier for conversation.  Remote Ink disabled.", MessageSeverity.Error);
            }
            else if (isSharing && conferenceIdentifier != "")
            {
                if (newSharingState == SharingState.SHARING_HOSTING)
                {
                    // An empty result, for example when no visible sharing frame exists yet,
                    // downgrades hosting to NOT_SHARING. The window-location monitor is used only
                    // while viewing, so it is dropped here.
                    newSharingBounds = SharedBounds();
                    if (newSharingBounds == Rectangle.Empty)
                    {
                        newSharingState = SharingState.NOT_SHARING;
                    }
                    DisposeLyncConvWindowMonitor();
                }
                else if (LyncConvWindowMonitor == null)
                {
                    // Viewing creates the monitor once; its location events trigger re-evaluation
                    // as the conversation window moves.
                    IntPtr convWindowHandle = LyncClient.GetAutomation().GetConversationWindow(Conversation).Handle;
                    LyncConvWindowMonitor = new WindowLocationMonitor(convWindowHandle);
                    LyncConvWindowMonitor.OnLocationChanged += ConversationWindowLocationChanged;
                }
            }

            // Same state normally means nothing to do, except hosting with changed bounds.
            // Example: a host at (0,0,1920,1080) whose share grows to (0,0,3840,1080) passes this
            // check and gets a new host.
            if (newSharingState == CurrentSharingState
                && !(newSharingState == SharingState.SHARING_HOSTING && newSharingBounds != CurrentSharingBounds))
            {
                return;
            }

            CurrentSharingState = newSharingState;
            CurrentSharingBounds = newSharingBounds;

            Logger.Instance.Log("New sharing state is " + newSharingState, MessageSeverity.Informational);
            if (newSharingState == SharingState.SHARING_HOSTING)
            {
                Logger.Instance.Log("New screen bounds: " + newSharingBounds, MessageSeverity.Informational);
            }

            // Any state or bounds change discards the old participant before a new one is built.
            DisposeConferenceParticipant();

            //////
            // Update Application Sharing State
            if (newSharingState == SharingState.SHARING_HOSTING
                || newSharingState == SharingState.SHARING_VIEWING)
            {
                if (newSharingState == SharingState.SHARING_HOSTING)
                {
                    /* If ConferenceHost is turned off, return
                     * this can't be moved inside the ConferenceHost class c'tor because the CER Assistant uses ConferenceHost
                     * just to monitor state */
                    if (Config.ClientMode == ClientMode.Thin)
                    {
                        // Reset so hosting is never recorded while in Thin mode; each later
                        // hosting evaluation differs again and returns here again.
                        CurrentSharingState = SharingState.NOT_SHARING;
                        CurrentSharingBounds = Rectangle.Empty;
                        return;
                    }
                    ConferenceParticipant = new ConferenceHost(CurrentSharingBounds);
                }
                else
                {
                    ConferenceParticipant = new ConferenceViewer(CreateOverlayController());
                }

                // The finder factory gets the parsed domain and the conversation window handle.
                IServerFinderFactory finderFactory = new ServerFinderFactory(ConfDomain, LyncClient.GetAutomation().GetConversationWindow(Conversation).Handle);

                // Initialize/Fetch Server after Application Sharing is updated
                try
                {
                    if (!ConferenceParticipant.TryInitialize(conferenceIdentifier, LyncClient.GetClient(false).Uri, RegistryHelper.GetClientType(), finderFactory))
                    {
                        Logger.Instance.Log("Unable to initialize conference participant", MessageSeverity.Error);
                        // Resetting state to NOT_SHARING makes the next periodic check see a
                        // change and retry. Example: budget 3 drops to 2, then 1, then 0; the
                        // third failure disables the timer and, when hosting, shows the generic
                        // dialog once.
                        HandleFailedParticipantInitialize();
                        --ParticipantInitRetryCount;

                        // Issue generic message dialog
                        if (showGenericErrorDialog && this.ParticipantInitRetryCount <= 0 && newSharingState == SharingState.SHARING_HOSTING)
                        {
                            showGenericErrorDialog = false;
                            UIHelper.IssueMessageBox(StringConstants.GENERIC_ERROR_MESSAGE, StringConstants.ERROR_MB_TITLE);
                        }
                    }
                }
                catch (InvalidCredentialException)
                {
                    if (showCredentialsRequiredDialog)
                    {
                        showCredentialsRequiredDialog = false;
                        UIHelper.IssueMessageBox(StringConstants.NO_CREDENTIALS_ERROR, StringConstants.ERROR_MB_TITLE);
                    }
                    // Missing credentials end retries at once by setting the budget to zero.
                    HandleFailedParticipantInitialize();
                    this.ParticipantInitRetryCount = 0;
                }
                catch (OutOfLicensesException)
                {
                    if (showOutOfLicensesDialog)
                    {
                        showOutOfLicensesDialog = false;
                        UIHelper.IssueMessageBox(StringConstants.EXCEEDED_LICENSE_ERROR, StringConstants.ERROR_MB_TITLE);
                    }
                    // This path leaves the participant and the current state in place, so a
                    // following update with the same state returns early instead of retrying; the
                    // budget is set to zero as well.
                    this.ParticipantInitRetryCount = 0;
                }
                catch (Exception ex)
                {
                    // Any other exception is handled like a false return: state cleared, budget
                    // decremented, generic dialog at most once and only when hosting.
                    Logger.Instance.Log("Unable to initialize conference participant", ex, MessageSeverity.Error);
                    HandleFailedParticipantInitialize();
                    --ParticipantInitRetryCount;

                    // Issue generic message dialog
                    if (showGenericErrorDialog && this.ParticipantInitRetryCount <= 0 && newSharingState == SharingState.SHARING_HOSTING)
                    {
                        showGenericErrorDialog = false;
                        UIHelper.IssueMessageBox(StringConstants.GENERIC_ERROR_MESSAGE, StringConstants.ERROR_MB_TITLE);
                    }
                }
            }
        }

        private void HandleFailedParticipantInitialize()
        {
            // Clearing state to NOT_SHARING is what lets a later evaluation treat the share as new
            // and attempt another participant.
            DisposeConferenceParticipant();
            this.CurrentSharingState = SharingState.NOT_SHARING;
            this.CurrentSharingBounds = Rectangle.Empty;
        }

        private void InvalidateSharingState()
        {
            // Signals the monitor thread rather than updating inline; a no-op before TryInitialize
            // and after Dispose.
            if (lyncMonitorThread != null)
            {
                lyncMonitorThread.Set();
            }
        }

        private void DisposeConferenceParticipant()
        {
            if (this.ConferenceParticipant != null)
            {
                this.ConferenceParticipant.Dispose();
                this.ConferenceParticipant = null;
            }
        }

        private void DisposeLyncConvWindowMonitor()
        {
            if (LyncConvWindowMonitor != null)
            {
                LyncConvWindowMonitor.OnLocationChanged -= ConversationWindowLocationChanged;
                LyncConvWindowMonitor.Dispose();
                LyncConvWindowMonitor = null;
            }
        }

        /// <summary>
        /// Decides sharing state from the conversation; called on the monitor thread at the start
        /// of every update.
        /// </summary>
        protected abstract SharingState CalculateSharingState();

        /// <summary>
        /// Supplies the overlay controller a ConferenceViewer is built with when viewing.
        /// </summary>
        protected abstract IOverlayController CreateOverlayController();

        protected bool IsLyncSharingBarVisible()
        {
            // True when the subclass finds a sharing-bar window handle.
            return (LyncSharingBarWindowHandle() != IntPtr.Zero);
        }
        protected abstract IntPtr LyncSharingBarWindowHandle();

        /**
         * Computes bounding rectable of the shared Lync viewing area
         * not including any windows that belong to the client.
         */
        private Rectangle SharedBounds()
        {
            Rectangle bounds = Rectangle.Empty;
            IntPtr hwnd = IntPtr.Zero;
            // Passing the previous handle as the child-after argument walks every top-level window
            // with this class, one per call, until zero is returned.
            while ((hwnd = WinInterop.FindWindowEx(IntPtr.Zero /* parent desktop */, hwnd, "AppSharing_TransparentFrame", null /*windowName*/)) != IntPtr.Zero)
            {
                if (WinInterop.IsWindowVisible(hwnd))
                {
                    RECT rect = new RECT();

                    // GetWindowRect(..)
                    // "The dimensions are given in screen coordinates that are relative to the upper-left corner of the screen."
                    if (!WinInterop.GetWindowRect(hwnd, ref rect))
                    {
                        Logger.Instance.Log("Unable to determine shared screen", MessageSeverity.Informational);
                        return Rectangle.Empty;
                    }
                    // RECT holds edges, Rectangle holds size: right 1920 and left 0 give width
                    // 1920.
                    Rectangle monitorSpecificRect = new Rectangle(rect.left, rect.top, rect.right - rect.left, rect.bottom - rect.top);

                    // Union with Empty would pull the origin into the result; (0,0,0,0) joined
                    // with (100,100,50,50) gives (0,0,150,150), so the first frame is taken as it
                    // is.
                    if (bounds.IsEmpty)
                    {
                        bounds = monitorSpecificRect;
                    }
                    else
                    {
                        // Frames on several monitors merge into one box: (0,0,1920,1080) and
                        // (1920,0,1280,1024) give (0,0,3200,1080).
                        bounds = Rectangle.Union(bounds, monitorSpecificRect);
                    }
                }
            }
            if (bounds.IsEmpty)
            {
                Logger.Instance.Log("No screen sharing detected.", MessageSeverity.Informational);
            }
            return bounds;
        }
    }

    /// <summary>
    /// Lync 2013 rules for sharing state, the overlay controller and the sharing-bar window class.
    /// </summary>
    internal class Lync2013ConversationMonitor : LyncConversationMonitor
    {
        public Lync2013ConversationMonitor(Conversation conversation)
            : base(conversation)
        {
        }

        protected override IOverlayController CreateOverlayController()
        {
            return new Lync2013OverlayController(this.Conversation);
        }

        protected override IntPtr LyncSharingBarWindowHandle()
        {
            // Returns the first top-level window of this class, or zero when none exists.
            return WinInterop.FindWindowEx(IntPtr.Zero, IntPtr.Zero, "LyncAppSharingToolbar", null);
        }

        protected override SharingState CalculateSharingState()
        {
            // A missing modality collection or no application-sharing entry counts as not sharing.
            if (Conversation == null || Conversation.Modalities == null || !Conversation.Modalities.ContainsKey(ModalityTypes.ApplicationSharing))
            {
                return SharingState.NOT_SHARING;
            }

            // The explicit cast throws for a wrong type; the null check only covers a null entry.
            ApplicationSharingModality asModality = (ApplicationSharingModality)Conversation.Modalities[ModalityTypes.ApplicationSharing];
            if (asModality == null)
            {
                return SharingState.NOT_SHARING;
            }

            ParticipationState participationState = asModality.ParticipationState;
            switch (participationState)
            {
                case ParticipationState.Failed:
                case ParticipationState.Disabled:
                    return SharingState.NOT_SHARING;
                case ParticipationState.Active:
                case ParticipationState.Enabled:
                    // Active or Enabled counts as viewing only while the sharing stage is visible
                    // in the conversation window.
                    IntPtr hwnd = LyncClient.GetAutomation().GetConversationWindow(this.Conversation).Handle;
                    if (!LyncOverlayController.IsStageVisible(hwnd))
                    {
                        return SharingState.NOT_SHARING;
                    }
                    return SharingState.SHARING_VIEWING;
                case ParticipationState.Idle:
                    // in idle state, we are not certain if we are sharing or viewing since both
                    // may be able to start. If Lync agreed to start the session to begin with, we're fine, so
                    // take no action
                    return SharingState.NOT_SHARING;
                case ParticipationState.Listening: // Sharing shared resource
                    // Hosting requires exactly one local resource that is the desktop or a window;
                    // any other count is logged and treated as not sharing.
                    if (asModality.LocalSharedResources.Count == 1) // We can only support one
                    {
                        SharingResource sr = asModality.LocalSharedResources[0];
                        if (sr.Type == SharingResourceType.Desktop
                        || sr.Type == SharingResourceType.Window)
                        {
                            return SharingState.SHARING_HOSTING; // Typical state
                        }
                    }
                    else
                    {
                        Logger.Instance.Log("Sharing more than 1 resource is not supported", MessageSeverity.Informational);
                    }
                    return SharingState.NOT_SHARING;
                default:
                    // Any other participation state is treated as not sharing.
                    return SharingState.NOT_SHARING;
            }
        }
    }
}
