/*
 * Serves one WCF session as a bridge between a remote client and a shared side-by-side Lync
 * client, so that client can take part in an ink conference. Initialize must come first: it
 * records the conference, user and ink server address, initializes the shared client if needed and
 * signs it in under the shared lock. Subscribe then opens a short IM conversation with the ink
 * bot, sends one request, waits for one reply, checks the reply code against the requester type
 * and joins the returned ink conference. Messages from that conference go to the session's
 * callback, SendMessage writes into it, and Unsubscribe or the end of the session leaves it.
 */
namespace LorlaVan.Client.RemoteInkProxy
{
    using System;
    using System.ServiceModel;
    using Smart.ConnectorForLync.Shared;
    using Smart.ConnectorForLync.Shared.Model;
    using LorlaVan.Shared.Logging;
    using Microsoft.Lync.Model;
    using Ninject;
    using Ninject.Extensions.Wcf;
    using System.Threading;

    /// <summary>
    /// WCF creates one instance per session and runs its calls one at a time, so the instance
    /// fields belong to a single remote client, while the Lync client and the lock object are
    /// shared across sessions.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, ConcurrencyMode = ConcurrencyMode.Single)]
    public class LyncRemoteInkProxy : IRemoteInkProxy
    {
        // The latest version of the IRemoteInkProxy interface associated with this proxy
        const string _clientVersion = "2.0";
        /// <summary>
        /// Names of the step in progress, put into the fault text that Initialize builds.
        /// </summary>
        const string signingIn = "signing in";
        const string initializing = "initializing";

        /// <summary>
        /// Static, and set again by each new proxy to the injected object; Initialize holds it
        /// while it checks and changes the sign-in state.
        /// </summary>
        private static object _lock;
        /// <summary>
        /// Set by the IM conversation's message handler once a reply arrives; Subscribe resets it
        /// and then waits on it.
        /// </summary>
        private ManualResetEvent _subscribeResponseEvent = new ManualResetEvent(false);

        private ISyncLyncClient _lyncClient;
        private IOperationContext _context;
        private IRemoteInkProxyCallback _callback;
        /// <summary>
        /// Set only at the end of a successful Initialize and never cleared in this class.
        /// </summary>
        private bool _connected;
        string _localUserUri;
        ClientType _clientType;
        string _conferenceId;
        string _inkServerSIPAddress;
        private string _subscribeResponse;
        private ISyncConversation _inkConference;

        public LyncRemoteInkProxy(ISyncLyncClient lyncClient, IOperationContext context, [Named("oplock")]object oplock)
        {
            _lyncClient = lyncClient;
            _context = context;
            LyncRemoteInkProxy._lock = oplock;
            _clientType = ClientType.None;

            // The callback channel is taken once, at construction, and is used both for conference
            // messages and for forced sign-out notices.
            _callback = _context.GetCallbackChannel<IRemoteInkProxyCallback>();
            // The client is shared, so this subscription has to be removed when the session ends,
            // which the Closed and Faulted handlers do; with no instance context those handlers
            // are not attached and it stays.
            _lyncClient.ForcedSignOut += ForcedSignOut;

            if (_context.GetInstanceContext() != null)
            {
                _context.GetInstanceContext().Closed += InstanceContext_Closed;
                _context.GetInstanceContext().Faulted += InstanceContext_Faulted;
            }
        }

        public void Initialize(string conferenceId, string userUri, ClientType clientType, string inkServerSIPAddress)
        {
            string transitionalState = null;
            bool initialized = false;
            bool alreadyInitialized = false;

            // clientType is not checked, only the three strings.
            if (String.IsNullOrWhiteSpace(conferenceId) || String.IsNullOrWhiteSpace(userUri) || String.IsNullOrWhiteSpace(inkServerSIPAddress))
            {
                // We don't have the context on the client, so we just won't use it on the proxy so we don't need to bubble the exception back
                throw new FaultException<IllegalArgumentFault>(new IllegalArgumentFault(), "Parameters cannot be null or empty");
            }
            // Stored before the retry loop, so they are kept even if Initialize then fails; a
            // first call that fails leaves _connected false, and Subscribe refuses to run.
            _conferenceId = conferenceId;
            _inkServerSIPAddress = inkServerSIPAddress;
            _localUserUri = userUri;
            _clientType = clientType;

            Logger.Instance.Log("Begin LyncRemoteInkProxy::Initialize");
            // A second pass runs only after AlreadyInitializedException; that pass skips
            // Initialize and goes straight to sign-in, so a client that is already initialized is
            // reused rather than treated as an error. Every other path either sets initialized or
            // throws.
            while (!initialized)
            {
                try
                {
                    if (!alreadyInitialized)
                    {
                        // Recorded before each step so a fault names the step that failed, e.g.
                        // "... when initializing: ..." or "... when signing in: ...".
                        transitionalState = initializing;
                        _lyncClient.Initialize();
                        Logger.Instance.Log("Lync side-by-side client initialized", MessageSeverity.Informational);
                    }

                    transitionalState = signingIn;
                    // The state check and SignIn have to stay inside the same lock; a check made
                    // outside it could be outdated by another session before the call.
                    lock (_lock)
                    {
                        if (_lyncClient.ClientState == ClientState.SignedOut)
                        {
                            _lyncClient.SignIn(userUri);
                            Logger.Instance.Log(string.Format("Lync side-by-side client signed in as user: {0}", userUri), MessageSeverity.Informational);
                        }
                        else if (_lyncClient.ClientState == ClientState.SignedIn)
                        {
                            // userUri is not compared with the user already signed in; the
                            // existing sign-in is reused as it is.
                            Logger.Instance.Log("While signing in: already signed into Lync");
                        }
                        else
                        {
                            // Any other state, such as SigningIn or SigningOut, is a fault; being
                            // a FaultException it leaves through the FaultException clause
                            // unchanged instead of being rewrapped by the general clause.
                            throw ProxyFaultException<SignInFault>(string.Format("Conference {0}: side-by-side in rare state when {1}: {2}",
                                conferenceId, transitionalState, _lyncClient.ClientState.ToString()), null);
                        }
                    }

                    initialized = true;
                }
                catch (AlreadyInitializedException)
                {
                    Logger.Instance.Log("While initializing: side-by-side has already been initialized");
                    alreadyInitialized = true;
                }
                catch (InvalidCredentialsException)
                {
                    // Built directly rather than through ProxyFaultException, so this fault is not
                    // logged here.
                    throw new FaultException<CredentialFault>(new CredentialFault(),
                        String.Format("Conference {0}: credential requested when {1} side-by-side", conferenceId, transitionalState));
                }
                catch (ClientNotFoundException ex)
                {
                    throw ProxyFaultException<ClientNotFoundFault>("Can't access the Lync process", ex);
                }
                catch (FaultException)
                {
                    // Keeps faults raised inside the try from reaching the general clause and
                    // being turned into SignInFault.
                    throw;
                }
                catch (Exception ex)
                {
                    throw ProxyFaultException<SignInFault>(String.Format("Conference {0}: side-by-side throws exception when {1}: {2}",
                        conferenceId, transitionalState, ex.GetType().ToString()), ex);
                }
            }

            _connected = true;
            Logger.Instance.Log("End LyncRemoteInkProxy::Initialize");
        }

        public bool IsConnectionOpened()
        {
            // Both a callback channel and a completed Initialize are needed; Subscribe checks this
            // before it contacts the ink bot.
            return _callback != null && _connected;
        }

        public void Subscribe(RequesterType requesterType, bool inkEnabled)
        {
            Logger.Instance.Log("Begin LyncRemoteInkProxy::Subscribe");
            if (!IsConnectionOpened())
            {
                throw new FaultException<InvalidStateFault>
                    (new InvalidStateFault(),
                    "Subscribe failed because service has not been initialized");
            }

            // Its handler fills _subscribeResponse; the conversation serves only this exchange and
            // is disposed in the finally block.
            ISyncConversation imConversation = StartIMConversationToInkBot();
            // Reset after the conversation exists and before the request goes out, so a signal
            // left over from an earlier Subscribe can't end this wait.
            _subscribeResponseEvent.Reset();

            var request = new InkbotRequest(requesterType, _conferenceId, _clientType, _clientVersion, inkEnabled);
            try
            {
                Logger.Instance.Log(String.Format("Sending subscribe message to ink bot: {0}", request.Serialize()));
                imConversation.SendMessage(request.Serialize());

                Logger.Instance.Log("Waiting for subscription response from ink bot");
                // Waits at most 20 seconds; TimeoutException is not a FaultException, so the
                // general clause below turns it into SubscribeFault.
                if (!_subscribeResponseEvent.WaitOne(TimeSpan.FromSeconds(20)))
                {
                    throw new TimeoutException("Timeout waiting for server to respond to subscription request");
                }

                // Throws a fault for every reply except a success code that matches the requester
                // type and carries a conference URI; those faults pass the FaultException clause
                // unchanged.
                var subscribeResponse = ProcessSubscribeResponse(requesterType, _subscribeResponse);

                // A conference joined by an earlier Subscribe is left before it is replaced. The
                // handler is attached before joining so messages arriving during the join reach
                // the callback.
                if (_inkConference != null)
                {
                    Unsubscribe();
                }
                _inkConference = new SyncConversation();
                _inkConference.MessageReceived += Handle_InkConferenceResponseReceived;
                // JoinConference does not replace the object passed by ref; it initializes it with
                // the joined conversation.
                _lyncClient.JoinConference(subscribeResponse.InkConferenceURI, ref _inkConference);
                Logger.Instance.Log(String.Format("Successfully joined ink conference: {0}", subscribeResponse.InkConferenceURI),
                    MessageSeverity.Informational);
            }
            catch (ClientNotFoundException ex)
            {
                throw ProxyFaultException<ClientNotFoundFault>("Can't access the Lync process", ex);
            }
            catch (FaultException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw ProxyFaultException<SubscribeFault>("Subscription failed", ex);
            }
            finally
            {
                // The IM conversation is disposed whether or not the join succeeded.
                imConversation.Dispose();
            }

            Logger.Instance.Log("End LyncRemoteInkProxy::Subscribe");
        }

        public void Unsubscribe()
        {
            Logger.Instance.Log(String.Format("Unsubscribing from ink conference for: {0}", _conferenceId), MessageSeverity.Informational);
            // Also called from Subscribe before a new join and from the session's Closed and
            // Faulted handlers.
            Logger.Instance.FlushLog();

            // With nothing joined the call only logs.
            if (_inkConference != null)
            {
                try
                {
                    // The handler is removed before Dispose so the callback gets no more messages
                    // from this conference; _inkConference is cleared only if Dispose returns, so
                    // after a failure it stays set and a later call tries again.
                    _inkConference.MessageReceived -= Handle_InkConferenceResponseReceived;
                    _inkConference.Dispose();
                    _inkConference = null;
                }
                catch (Exception ex)
                {
                    throw ProxyFaultException<SubscribeFault>("Unsubscribe failed", ex);
                }
            }
        }

        public void SendMessage(string message)
        {
            // State is checked before the argument, so with no conference even a valid message
            // gets InvalidStateFault.
            if (_inkConference == null)
            {
                throw ProxyFaultException<InvalidStateFault>("Can't send message, subscribe first.", null);
            }

            if (String.IsNullOrWhiteSpace(message))
            {
                throw ProxyFaultException<IllegalArgumentFault>("Message can't be empty.", null);
            }

            try
            {
                _inkConference.SendMessage(message);
            }
            catch (ConversationStateException ex)
            {
                // ConversationStateException is reported with the same fault as an unreachable
                // Lync process; every other error becomes InvalidStateFault with the message text
                // included.
                throw ProxyFaultException<ClientNotFoundFault>("Can't access the Lync process", ex);
            }
            catch (Exception ex)
            {
                throw ProxyFaultException<InvalidStateFault>("Failed to send message: " + message, ex);
            }
        }

        private FaultException<T> ProxyFaultException<T>(string message, Exception exception)
        {
            // T needs a parameterless constructor and is created with no data set, so the text is
            // the only detail the remote side gets. The inner exception goes only to the log, not
            // into the returned FaultException; callers throw the result themselves.
            var fault = Activator.CreateInstance<T>();
            var faultException = new FaultException<T>(fault, message);

            if (exception == null)
            {
                // Without an inner exception the fault itself is logged; otherwise the message and
                // the inner exception are logged.
                Logger.Instance.Log(faultException, MessageSeverity.Error);
            }
            else
            {
                Logger.Instance.Log(message, exception, MessageSeverity.Error);
            }

            return faultException;
        }

        private ISyncConversation StartIMConversationToInkBot()
        {
            Logger.Instance.Log("StartIMConversationToInkBot: Starting an IM conversation to " + _inkServerSIPAddress);
            // Tracks the current step for the fault text; e.g. if AddParticipant throws, the fault
            // reads "Operation [AddInkBotToIM] failed when ...".
            string operation = "AddConversation";
            ISyncConversation imConversation = new SyncConversation();
            // The handler is attached before anything is sent to the ink bot, so it is in place
            // for the first reply.
            imConversation.MessageReceived += Handle_SubscribeResponseReceived;
            try
            {
                Logger.Instance.Log("StartIMConversationToInkBot: Adding conversation to Lync client");
                _lyncClient.AddConversation(ref imConversation);

                operation = "AddInkBotToIM";
                Logger.Instance.Log("StartIMConversationToInkBot: Adding ink bot as participant");
                imConversation.AddParticipant(_inkServerSIPAddress);

                operation = "SendToastMessage";
                Logger.Instance.Log("StartIMConversationToInkBot: Sending toast message");
                // Only this short message is sent here; the subscribe request itself is sent later
                // by Subscribe.
                imConversation.SendMessage("toast");
            }
            catch (ClientNotFoundException ex)
            {
                // ClientNotFoundException gets its own fault; every other failure becomes
                // StartIMFault naming the step.
                throw ProxyFaultException<ClientNotFoundFault>("Can't access the Lync process", ex);
            }
            catch (Exception ex)
            {
                throw ProxyFaultException<StartIMFault>(String.Format("Operation [{0}] failed when {1} try to start an IM conversation to {2}",
                    operation, _localUserUri, _inkServerSIPAddress), ex);
            }

            return imConversation;
        }

        protected InkbotResponse ProcessSubscribeResponse(RequesterType requesterType, string response)
        {
            InkbotResponse subscribeResponse;
            try
            {
                // Any failure to parse the reply becomes SubscribeFault.
                subscribeResponse = InkbotResponse.Deserialize(response);
            }
            catch (Exception ex)
            {
                throw ProxyFaultException<SubscribeFault>("Could not read subscribe response from server", ex);
            }

            // Hosts accept 5001, 5003 and 5004 and get a license fault on 5002; viewers
            // accept 6001 and get a not-found fault on 6002; a success code also needs a non-empty
            // conference URI.
            switch (subscribeResponse.ResponseCode)
            {
                // These codes always throw; the text names the code for Host and Viewer, and
                // reports any other requester type as unhandled.
                case (int)InkbotResponseCode.UnknownError:
                case (int)InkbotResponseCode.InvalidClientType:
                case (int)InkbotResponseCode.RequestXMLFailedValidation:
                case (int)InkbotResponseCode.ResponseXMLFailedValidation:
                    if (requesterType == RequesterType.Host || requesterType == RequesterType.Viewer)
                    {
                        throw ProxyFaultException<SubscribeFault>(String.Format("{0} while subscribing as {1}", Enum.GetName(typeof(InkbotResponseCode), subscribeResponse.ResponseCode), requesterType.ToString()), null);
                    }
                    else
                    {
                        throw ProxyFaultException<SubscribeFault>(String.Format("Error while subscribing: unhandled requester type: {0}", requesterType.ToString()), null);
                    }

                // Example: a Host getting InkConferenceCreatedSuccessfully with a URI gets the
                // response back; a Viewer getting the same code gets an unexpected-response
                // SubscribeFault.
                case (int)InkbotResponseCode.InkConferenceCreatedSuccessfully:
                case (int)InkbotResponseCode.InkConferenceFoundForHost:
                case (int)InkbotResponseCode.HostURIUpdatedForNewHost:
                    if (requesterType != RequesterType.Host)
                    {
                        throw UnexpectedSubscribeResponseFaultException(requesterType, subscribeResponse.ResponseCode);
                    }
                    else if (string.IsNullOrWhiteSpace(subscribeResponse.InkConferenceURI))
                    {
                        throw ProxyFaultException<SubscribeFault>("Received null or empty conferenceURI from server", null);
                    }
                    return subscribeResponse;

                // Matched by its number rather than by an enum member.
                case 5002:
                    if (requesterType == RequesterType.Host)
                    {
                        throw ProxyFaultException<LicenseNotAvailableFault>("Subscribe rejected because no licenses available", null);
                    }
                    else
                    {
                        throw UnexpectedSubscribeResponseFaultException(requesterType, subscribeResponse.ResponseCode);
                    }

                case (int)InkbotResponseCode.InkConferenceFound:
                    if (requesterType != RequesterType.Viewer)
                    {
                        throw UnexpectedSubscribeResponseFaultException(requesterType, subscribeResponse.ResponseCode);
                    }
                    else if (string.IsNullOrWhiteSpace(subscribeResponse.InkConferenceURI))
                    {
                        throw ProxyFaultException<SubscribeFault>("Received null or empty conferenceURI from server", null);
                    }
                    return subscribeResponse;

                case (int)InkbotResponseCode.RequestedInkConferenceNotFound:
                    if (requesterType == RequesterType.Viewer)
                    {
                        throw ProxyFaultException<InkConferenceNotFoundFault>(String.Format("There is no ink conference associated with that conferenceUri"), null);
                    }
                    else
                    {
                        throw UnexpectedSubscribeResponseFaultException(requesterType, subscribeResponse.ResponseCode);
                    }

                // Any code not listed above gives SubscribeFault with the raw number in the text.
                default:
                    throw ProxyFaultException<SubscribeFault>(String.Format("Unexpected error while subscribing as {0}: Response code: {1}", requesterType.ToString(),
                        subscribeResponse.ResponseCode), null);
            }
        }

        private FaultException<SubscribeFault> UnexpectedSubscribeResponseFaultException(RequesterType requestType, int responseCode)
        {
            // Enum.GetName returns null for a code with no enum member, and String.Format prints
            // that as empty text.
            return ProxyFaultException<SubscribeFault>(String.Format("Unexpected error [{0}] while subscribing as {1}",
                Enum.GetName(typeof(InkbotResponseCode), responseCode), requestType.ToString()), null);
        }

        private void Handle_SubscribeResponseReceived(String sourceUri, String message)
        {
            // The message is stored before the event is set, so the waiting Subscribe reads it
            // after waking; sourceUri is ignored and a later message overwrites an earlier one.
            _subscribeResponse = message;
            _subscribeResponseEvent.Set();
        }

        private void Handle_InkConferenceResponseReceived(String sourceUri, String message)
        {
            try
            {
                // A disposed callback is logged and skipped; any other exception from the callback
                // is not caught here and goes back to whatever raised MessageReceived.
                _callback.OnMessage(sourceUri, message);
            }
            catch (ObjectDisposedException ex)
            {
                Logger.Instance.Log("Callback instance has already been disposed", ex,
                    MessageSeverity.Informational);
            }
        }

        private void ForcedSignOut(object sender, EventArgs e)
        {
            if (_callback != null)
            {
                try
                {
                    // Every exception is caught; without this catch it would go back into
                    // SyncLyncClient.StateChanged, which raises this event.
                    _callback.OnForcedSignOut();
                }
                catch (Exception ex)
                {
                    Logger.Instance.Log("Calling OnForcedSignOut throws exception", ex, MessageSeverity.Error);
                }
            }
        }

        private void InstanceContext_Closed(object sender, EventArgs e)
        {
            // Unhooks from the shared client when the session closes so a forced sign-out is not
            // sent to a dead session, and leaves its ink conference.
            _lyncClient.ForcedSignOut -= ForcedSignOut;
            LeaveInkConference();
        }

        private void InstanceContext_Faulted(object sender, EventArgs e)
        {
            // Same clean-up as InstanceContext_Closed, for a session that faulted.
            _lyncClient.ForcedSignOut -= ForcedSignOut;
            LeaveInkConference();
        }

        private void LeaveInkConference()
        {
            if (_inkConference != null)
            {
                try
                {
                    Unsubscribe();
                }
                catch (FaultException)
                {
                    // Unsubscribe has logged the failure; the session is gone, so nobody is told.
                }
            }
        }
    }
}
