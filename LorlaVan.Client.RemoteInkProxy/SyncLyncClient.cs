/*
 * Wraps the shared Lync client so its asynchronous Begin/End operations are run as request objects
 * with fixed time limits, and passes its events on in simpler form. Conversation added and removed
 * events are passed on with the manager's conversation count, and a sign-out this class did not
 * start is raised as ForcedSignOut. SignOut and StateChanged share the _forcedSignOut flag to tell
 * the two kinds of sign-out apart. Dispose unhooks the events, signs out, shuts down and then ends
 * the side-by-side process, after which ClientState reports Uninitialized.
 */
namespace LorlaVan.Client.RemoteInkProxy
{
    using System;
    using Microsoft.Lync.Model;
    using Microsoft.Lync.Model.Conversation;
    using LorlaVan.Shared.Logging;

    public class SyncLyncClient : ISyncLyncClient, IDisposable
    {
        public event EventHandler<ConversationEventArgs> ConversationAdded;

        public event EventHandler<ConversationEventArgs> ConversationRemoved;

        public event EventHandler ForcedSignOut;

        /// <summary>
        /// True means the next sign-out counts as forced; SignOut clears it just before signing out
        /// and StateChanged sets it back.
        /// </summary>
        private bool _forcedSignOut = true;
        private LyncClient _lyncClient;
        private bool _disposed;

        public SyncLyncClient(LyncClient lyncClient)
        {
            RemoteInkProxyHelpers.CheckArgumentNull(lyncClient);
            _lyncClient = lyncClient;
            _lyncClient.ConversationManager.ConversationAdded += ConversationManager_ConversationAdded;
            _lyncClient.ConversationManager.ConversationRemoved += ConversationManager_ConversationRemoved;
            // All three subscriptions are removed in Dispose.
            _lyncClient.StateChanged += StateChanged;
        }

        public void Initialize()
        {
            Logger.Instance.Log("SyncLyncClient::Initialize");
            var initLyncRequest = new SyncAsyncRequest(_lyncClient.BeginInitialize, _lyncClient.EndInitialize, TimeSpan.FromSeconds(30));
            initLyncRequest.Run();
        }

        public void SignIn(string userUri)
        {
            Logger.Instance.Log("SyncLyncClient::SignIn - signing in as user: " + userUri);
            try
            {
                // Sign-in gets five minutes, against 30 seconds for every other request here.
                var signInRequest = new SignInRequest(_lyncClient, _lyncClient.BeginSignIn, _lyncClient.EndSignIn, TimeSpan.FromMinutes(5), userUri);
                signInRequest.Run();
            }
            catch (InvalidCredentialsException)
            {
                // After a credential failure the client is signed out before the exception is
                // rethrown; a LyncClientException from that sign-out is only logged, so the
                // credential exception still reaches the caller, which the proxy turns into
                // CredentialFault.
                try
                {
                    SignOut();
                }
                catch (LyncClientException ex)
                {
                    Logger.Instance.Log(string.Format("Signing out for credential request throws exception, exception= {0}", ex.GetType().ToString()), MessageSeverity.Error);
                }
                throw;
            }
        }

        public void SignOut()
        {
            Logger.Instance.Log("SyncLyncClient::SignOut");
            // Does nothing when already signed out, and leaves _forcedSignOut untouched.
            if (ClientState != ClientState.SignedOut)
            {
                // Cleared before the request so the SigningOut and SignedOut changes it causes
                // don't raise ForcedSignOut.
                _forcedSignOut = false;
                var signOutLyncRequest = new SyncAsyncRequest(_lyncClient.BeginSignOut, _lyncClient.EndSignOut, TimeSpan.FromSeconds(30));
                signOutLyncRequest.Run();
            }
        }

        public void Shutdown()
        {
            Logger.Instance.Log("SyncLyncClient::Shutdown");
            var shutdownRequest = new SyncAsyncRequest(_lyncClient.BeginShutdown, _lyncClient.EndShutdown, TimeSpan.FromSeconds(30));
            shutdownRequest.Run();
        }

        public void JoinConference(string conferenceUri, ref ISyncConversation syncConversation)
        {
            Logger.Instance.Log("Checking if conference already exists in ConversationManager");
            // Any open conversation with the same conferencing URI, compared without regard to
            // case, is ended before joining.
            foreach (Conversation conversation in _lyncClient.ConversationManager.Conversations)
            {
                object existingConferenceUri;
                if (conversation.Properties != null && conversation.Properties.TryGetValue(ConversationProperty.ConferencingUri, out existingConferenceUri) && existingConferenceUri != null &&
                    String.Compare(existingConferenceUri.ToString(), conferenceUri, true) == 0)
                {
                    Logger.Instance.Log(string.Format("Conference with uri: {0} already exists; ending existing conference", conferenceUri));
                    conversation.End();
                }
            }
            Logger.Instance.Log("Joining conference with conferenceUri: " + conferenceUri);
            // The URI is wrapped for the join, e.g. "abc" becomes "conf:abc?required-media=chat".
            var inkRATConversationRequest = new ConversationRequest(_lyncClient, () => _lyncClient.ConversationManager.JoinConference("conf:" + conferenceUri + "?required-media=chat"), TimeSpan.FromSeconds(30));
            inkRATConversationRequest.Run();
            Logger.Instance.Log("Initializing SyncConversation");
            // The ref parameter is not reassigned; the caller's object is initialized with the new
            // conversation.
            syncConversation.Initialize(inkRATConversationRequest.Conversation, _lyncClient);
        }

        public void AddConversation(ref ISyncConversation syncConversation)
        {
            var conversationRequest = new ConversationRequest(_lyncClient, _lyncClient.ConversationManager.AddConversation, TimeSpan.FromSeconds(30));
            conversationRequest.Run();
            syncConversation.Initialize(conversationRequest.Conversation, _lyncClient);
        }

        public ClientState ClientState
        {
            get
            {
                // Returns Uninitialized once Dispose has cleared the client.
                return (_lyncClient != null) ? _lyncClient.State : ClientState.Uninitialized;
            }
        }

        ~SyncLyncClient()
        {
            // Reached only if Dispose was never called.
            Dispose(false);
        }

        public void Dispose()
        {
            Logger.Instance.Log("SyncLyncClient::Dispose");
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                // Set first so any second call, including one from the finalizer, does nothing.
                _disposed = true;

                if (_lyncClient != null)
                {
                    // Unhooked before signing out, so the sign-out below runs no StateChanged
                    // handling here and raises no ForcedSignOut.
                    _lyncClient.ConversationManager.ConversationAdded -= ConversationManager_ConversationAdded;
                    _lyncClient.ConversationManager.ConversationRemoved -= ConversationManager_ConversationRemoved;
                    _lyncClient.StateChanged -= StateChanged;
                }

                // Sign-out and shutdown each have their own catch, so a failure in one still lets
                // the other run, and the finally block ends the side-by-side process in either
                // case.
                try
                {
                    Logger.Instance.Log("Dispose: Signing out Side-by-Side client");
                    SignOut();
                }
                catch (Exception ex)
                {
                    Logger.Instance.Log("Dispose: Exception when signing out the side-by-side client", ex, MessageSeverity.Error);
                }

                try
                {
                    Logger.Instance.Log("Dispose: Shutting down Side-by-Side client");
                    Shutdown();
                }
                catch (Exception ex)
                {
                    Logger.Instance.Log("Dispose: Exception when shutting down the side-by-side client", ex, MessageSeverity.Error);
                }
                finally
                {
                    _lyncClient = null;
                    RemoteInkProxyHelpers.ShutdownSideBySideLync();
                    Logger.Instance.Log("Dispose: Side-by-Side client terminated");
                }
            }
        }

        private void ConversationManager_ConversationAdded(object sender, ConversationManagerEventArgs e)
        {
            if (ConversationAdded != null)
            {
                // The argument carries the manager's conversation count when the event is handled;
                // the manager's own event arguments are not passed on.
                var convoEvent = new ConversationEventArgs(_lyncClient.ConversationManager.Conversations.Count);
                ConversationAdded(this, convoEvent);
            }
        }

        private void ConversationManager_ConversationRemoved(object sender, ConversationManagerEventArgs e)
        {
            if (ConversationRemoved != null)
            {
                var convoEvent = new ConversationEventArgs(_lyncClient.ConversationManager.Conversations.Count);
                ConversationRemoved(this, convoEvent);
            }
        }

        private void StateChanged(object sender, ClientStateChangedEventArgs e)
        {
            // Example: SignOut sets the flag false, SignedIn to SigningOut keeps it false, and
            // SigningOut to SignedOut then raises nothing; the same two changes without SignOut
            // find the flag true and raise ForcedSignOut. Reaching SignedOut from any other state
            // never raises it.
            if (e.NewState == ClientState.SignedOut && e.OldState == ClientState.SigningOut && _forcedSignOut)
            {
                if (ForcedSignOut != null)
                {
                    Logger.Instance.Log("Lync client state changed unexpectedly to signed out - sending ForcedSignOut event");
                    ForcedSignOut(this, new EventArgs());
                }
            }
            // Reset on every state change but the step into SigningOut, so a SignOut call
            // suppresses only the sign-out it starts, through both of its steps.
            if (e.NewState != ClientState.SigningOut)
            {
                _forcedSignOut = true;
            }
        }
    }
}
