/*
 * Connects the RemoteInk client to a local proxy service over a WCF duplex named-pipe channel. It
 * forwards initialize, subscribe, unsubscribe and send calls to that proxy, and takes its
 * callbacks for messages, log lines and forced sign-outs. Three ManualResetEvents (channel opened,
 * initialized, subscribed) gate the calls, so the expected order is construct,
 * InitializeInkEndPoint, subscribe as host or viewer, then send. When the channel faults or the
 * proxy reports ClientNotFoundFault, the channel is rebuilt and the last stable state recorded by
 * SetConnectionState is replayed. As host it caches a ConferenceState to answer late viewers'
 * ConferenceStateRequest; as viewer it sends that request and waits for the reply.
 */
using System;
using System.Linq;
using System.Net.Sockets;
using System.ServiceModel;
using RemoteInkClient.ProxyServiceReference;
using Smart.ConnectorForLync.Shared;
using LorlaVan.Shared.Logging;
using LorlaVan.Shared.Messaging;
using System.Threading;
using System.Security.Authentication;
using System.Windows;
using System.Diagnostics;

namespace LorlaVan.Client.RemoteInkClient
{
    /// <summary>
    /// Manages server communication through proxy program and WCF connection.
    /// </summary>
    [CallbackBehavior(ConcurrencyMode = ConcurrencyMode.Reentrant)]
    internal class ProxyCommunication : AbstractServerCommunication, IRemoteInkProxyCallback
    {
        /// <summary>
        /// WCF components
        /// </summary>
        private DuplexChannelFactory<IRemoteInkProxy> _namedPipeBindingFactory;
        /// <summary>
        /// Replaced by ConnectToService on every reconnect and nulled while a reconnect is in
        /// progress; it is cast to IClientChannel for open, abort and dispose.
        /// </summary>
        private IRemoteInkProxy _clientProxy;

        /// <summary>
        /// Lock when replacing WCF service instance
        /// </summary>
        private object _reconnectLock = new Object();

        /// <summary>
        /// Client state for use when error ocurrs and we have to reinitialize the WCF service.
        /// </summary>
        enum ClientConnectionState { Disconnected, Initializing, Initalized, SubscribingAsHost, SubscribingAsViewer, SubscribedAsHost, SubscribedAsViewer };
        /// <summary>
        /// Tells WaitForReady how many gates to pass: Initialize and Unsubscribe need only the open
        /// channel, Subscribe also needs initialization, and SendMessage needs all three.
        /// </summary>
        enum Operation { Initialize, Unsubscribe, Subscribe, SendMessage };

        /// <summary>
        /// ConferenceState object based on message received from host and property updates observed while proxying requests to sip server
        /// </summary>
        private ConferenceState _cachedConferenceState; 
        /// <summary>
        /// Held while the cached state's host properties change and while a message is serialized,
        /// since the cached state is sent from the callback thread.
        /// </summary>
        private object _cachedConferenceStateLock = new Object();

        /// <summary>
        /// Client state
        /// </summary>
        private ClientConnectionState _lastStableConnectionState = ClientConnectionState.Disconnected;
        /// <summary>
        /// True while recovery replays Initialize and Subscribe calls. SetConnectionState then
        /// ignores the states those calls report, so a replay of SubscribedAsHost is not
        /// overwritten by the Initializing state that the replayed InitializeInkEndPoint records.
        /// </summary>
        private bool _isReconnecting;

        /// <summary>
        /// Whether to allow a literal token for ink placement when connection drops and client subscribes to publisher events upon reconnect
        /// </summary>
        private bool _inkEnabledAsHost;

        /// <summary>
        /// Client state specific to WCF proxy connection
        /// </summary>
        private ManualResetEvent _channelOpenedState = new ManualResetEvent(false);
        /// <summary>
        /// Set after a successful Initialize and reset on each reconnect or forced sign-out;
        /// Subscribe and SendMessage wait on it.
        /// </summary>
        private ManualResetEvent _initializedState = new ManualResetEvent(false);
        /// <summary>
        /// Set after a successful host or viewer subscribe and reset on reconnect; only SendMessage
        /// waits on it.
        /// </summary>
        private ManualResetEvent _subscribedState = new ManualResetEvent(false);

        /// <summary>
        /// Identity kept for RecoverConnectionState to replay Initialize; the password is not
        /// stored, and the replay passes null.
        /// </summary>
        private string _conferenceId;
        private string _userId;
        private ClientType _clientType;

        /// <summary>
        /// ConferenceState request
        /// </summary>
        private bool _waitingForInitialConferenceState;
        /// <summary>
        /// Set by OnMessage when the awaited ConferenceState arrives on the callback thread,
        /// releasing TrySubscribeView's 30-second wait.
        /// </summary>
        private ManualResetEvent _initialConferenceStateReceivedEvent = new ManualResetEvent(false);
        /// <summary>
        /// Raw XML of the received ConferenceState, handed back unparsed as TrySubscribeView's
        /// response.
        /// </summary>
        private string _initialConferenceStateData;

        /// <summary>
        /// The constructor blocks while ConnectToService retries, with about one second between
        /// failed opens, across up to four proxy restarts. If it gives up, no exception is thrown;
        /// later calls instead fail when WaitForChannelOpen times out after 45 seconds.
        /// </summary>
        public ProxyCommunication()
        {
            Logger.Instance.Log("A new instance of ProxyCommunication has been created");

            // Establish duplex communication
            TerminationPending = false;
            // TerminationPending is cleared first because ConnectToService checks it on every try.
            OpenDuplexChannel();
        }

        #region Event handlers

        /// <summary>
        /// Callback from the proxy for every incoming message. While a viewer waits for its initial
        /// state, any message is consumed here: a ConferenceState with host properties completes
        /// the wait, and everything else is dropped rather than forwarded.
        /// </summary>
        public void OnMessage(string source, string message)
        {
            // Deserialize the message wrapper
            IRemoteMessage remoteMessage;
            if (MessageSerializer.DeserializeXMLString(out remoteMessage, message))
            {
                // Check for ConferenceState (initial host properties)
                if (_waitingForInitialConferenceState)
                {
                    var conferenceState = remoteMessage as ConferenceState;
                    if (conferenceState != null && conferenceState.HostProperties != null)
                    {
                        Logger.Instance.Log("Received conference state message");
                        _initialConferenceStateData = message;
                        _waitingForInitialConferenceState = false;
                        _initialConferenceStateReceivedEvent.Set();
                    }
                    return;
                }

                // Handle ConferenceStateRequest as host by cloning previous state
                MessageFaultCode faultCode;
                // The host answers only once a state has been cached, which needs a
                // TrySubscribeHost call with non-null properties. Otherwise the request falls
                // through to the subscribers. The reply is sent from the callback thread, which
                // the Reentrant callback behaviour permits.
                if (_cachedConferenceState != null && remoteMessage is ConferenceStateRequest)
                {
                    Logger.Instance.Log("Received ConferenceStateRequest message");
                    if (TrySendMessage(_cachedConferenceState, MessageType.ConferenceState, out faultCode))
                    {
                        Logger.Instance.Log("ConferenceState message sent");
                    }
                    else
                    {
                        Logger.Instance.Log("Could not send ConferenceState message to channel, faultCode: " + faultCode, MessageSeverity.Error);
                    }
                    return;
                }

                // Handle normal messages
                try
                {
                    // translate to RemoteInkClientControl interface
                    base.OnMessage(source, remoteMessage);
                }
                catch (Exception exception)
                {
                    Logger.Instance.Log("Internal error while receiving message from server!", exception, MessageSeverity.Error);
                }
            }
            else
            {
                Logger.Instance.Log("Unable to deserialize incoming message: " + message, MessageSeverity.Error);
            }
        }

        /// <summary>
        /// Relays the proxy's log lines into the local log under a prefix, skipping blank ones.
        /// </summary>
        public void OnLog(string message, MessageSeverity severity)
        {
            if (!string.IsNullOrWhiteSpace(message))
            {
                Logger.Instance.Log("[proxy] " + message, severity);
            }
        }

        /// <summary>
        /// Unlike ReconnectAndRecoverConnectionState, this keeps the existing channel and only
        /// resets the initialized and subscribed gates before replaying state. The shared lock
        /// serializes it with channel-fault recovery.
        /// </summary>
        public void OnForcedSignOut()
        {
            Logger.Instance.Log("Recovering from OnForcedSignOut event - re-signing in and re-subscribing", MessageSeverity.Debug);

            lock (_reconnectLock)
            {
                _isReconnecting = true;
                _initializedState.Reset();
                _subscribedState.Reset();
                try
                {
                    RecoverConnectionState();
                }
                finally
                {
                    // Cleared even when recovery throws (credentials, licences), so later state
                    // changes are recorded again.
                    _isReconnecting = false;
                }
            }
        }

        #endregion

        #region Client interface methods

        /// <summary>
        /// Records Initializing before waiting, so a fault during the call replays initialization.
        /// CredentialFault is rethrown as InvalidCredentialException. ClientNotFoundFault restarts
        /// the proxy, replays state under the reconnect lock (which this thread may re-enter) and
        /// returns false. Other errors are logged and return false.
        /// </summary>
        public override bool InitializeInkEndPoint(string conferenceId, string userId, ClientType clientType, string userPassword)
        {
            Logger.Instance.Log("Connecting to Lync server");
            this._conferenceId = conferenceId;
            this._userId = userId;
            this._clientType = clientType;

            SetConnectionState(ClientConnectionState.Initializing);
            if (!WaitForReady(Operation.Initialize))
            {
                return false;
            }

            try
            {
                // The SIP address comes from Config, and the userPassword parameter is not passed
                // on.
                _clientProxy.Initialize(conferenceId, userId, clientType, Config.InkServerSIPAddress);
            }
            catch (FaultException<CredentialFault>)
            {
                throw new InvalidCredentialException();
            }
            catch (FaultException<ClientNotFoundFault>)
            {
                Logger.Instance.Log("Side-by-side Lync client unresponsive - restarting proxy service");
                ReconnectAndRecoverConnectionState(true);
                return false;
            }
            catch (Exception exception)
            {
                Logger.Instance.Log(exception, MessageSeverity.Error);
                return false;
            }

            Logger.Instance.Log("Connected to Lync server", MessageSeverity.Debug);
            SetConnectionState(ClientConnectionState.Initalized);
            // Releases callers blocked in WaitForInitialized, so subscribing can proceed.
            _initializedState.Set();
            return true;
        }

        public override bool IsConnectionOpened()
        {
            // Waits up to 45 seconds for the channel-opened event, returning false on timeout or
            // after Dispose.
            return WaitForChannelOpen();
        }

        public override bool TrySubscribeHost(bool inkEnabled, HostProperties hostProperties)
        {
            Logger.Instance.Log("Subscribing as host", MessageSeverity.Debug);
            // Recorded before waiting, so a fault that strikes mid-subscribe still replays a host
            // subscription; the ink flag is kept for that replay.
            SetConnectionState(ClientConnectionState.SubscribingAsHost);
            _inkEnabledAsHost = inkEnabled;

            if (WaitForReady(Operation.Subscribe))
            {
                try 
                {
                    _clientProxy.Subscribe(RequesterType.Host, inkEnabled);
                }
                catch (FaultException<LicenseNotAvailableFault>)
                {
                    // The license fault is turned into OutOfLicensesException for the caller, with
                    // no reconnect attempted.
                    throw new OutOfLicensesException();
                }
                catch (FaultException<ClientNotFoundFault>)
                {
                    Logger.Instance.Log("Side-by-side Lync client unresponsive - restarting proxy service");
                    ReconnectAndRecoverConnectionState(true);
                    return false;
                }
                catch (Exception exception)
                {
                    Logger.Instance.Log(exception, MessageSeverity.Error);
                    return false;
                }

                // Recovery calls this with null properties, so a replay keeps the existing cache
                // together with the updates UpdateCachedConferenceState has gathered since.
                if (hostProperties != null)
                {
                    _cachedConferenceState = new ConferenceState(inkEnabled, hostProperties);
                }

                Logger.Instance.Log("Subscribed as host", MessageSeverity.Debug);
                SetConnectionState(ClientConnectionState.SubscribedAsHost);
                _subscribedState.Set();

                return true;
            }

           return false;
        }

        /// <summary>
        /// Subscribes as viewer, then fetches the host's state. If WaitForReady fails on any try,
        /// the method returns false at once. Only InkConferenceNotFoundFault is retried: 50 tries
        /// with 3 seconds between them gives 150 seconds, the 2.5 minutes mentioned below.
        /// </summary>
        public override bool TrySubscribeView(out string response)
        {
            response = null;

            // Try up to 50 times to find the conference for 2.5 minutes.
            int tryCount = 0;
            Logger.Instance.Log("Subscribing as viewer", MessageSeverity.Debug);
            SetConnectionState(ClientConnectionState.SubscribingAsViewer);
            while (++tryCount <= 50)
            {
                if (WaitForReady(Operation.Subscribe))
                {
                    try
                    {
                        _clientProxy.Subscribe(RequesterType.Viewer, true);
                    }
                    catch (FaultException<InkConferenceNotFoundFault>)
                    {
                        Logger.Instance.Log(string.Format("Ink conference not found. Retrying in 3 seconds. ({0}/{1})", tryCount, 50));
                        Thread.Sleep(3000);
                        continue;
                    }
                    catch (FaultException<ClientNotFoundFault>)
                    {
                        Logger.Instance.Log("Side-by-side Lync client unresponsive - restarting proxy service");
                        ReconnectAndRecoverConnectionState(true);
                        return false;
                    }
                    catch (Exception exception)
                    {
                        Logger.Instance.Log(exception, MessageSeverity.Error);
                        return false;
                    }
                    break;
                }
                return false;
            }
            // Only reached with tryCount 51, when all 50 tries reported the conference missing; a
            // successful subscribe breaks out with tryCount at 50 or less.
            if (tryCount > 50)
            {
                Logger.Instance.Log(string.Format("Could not find ink conference after {0} attempts. Failed to subscribe as viewer.", 50), MessageSeverity.Warning);
                return false;
            }

            // Send request for initial host properties for ConferenceState message
            MessageFaultCode faultCode;
            // The request goes through TrySendMessage, which lets this type pass with only channel
            // and initialization ready, since the viewer's subscribed gate is not set yet.
            ConferenceStateRequest conferenceStateRequest = new ConferenceStateRequest();
            // Reset and set before the request is sent, so a reply arriving at once is taken as the
            // reply, and a later viewer subscribe waits for a fresh reply.
            _initialConferenceStateReceivedEvent.Reset();
            _waitingForInitialConferenceState = true;
            Logger.Instance.Log("Sending ConferenceStateRequest for initial host info");
            if (!TrySendMessage(conferenceStateRequest, MessageType.ConferenceStateRequest, out faultCode))
            {
                _waitingForInitialConferenceState = false;
                Logger.Instance.Log("Could not send ConferenceStateRequest message to channel, faultCode: " + faultCode, MessageSeverity.Error);
                return false;
            }

            Logger.Instance.Log("Waiting for initial conference state message");
            // The event is set by OnMessage on the callback thread; the flag is cleared on timeout
            // so later messages are forwarded normally again.
            if (!_initialConferenceStateReceivedEvent.WaitOne(TimeSpan.FromSeconds(30)))
            {
                _waitingForInitialConferenceState = false;
                Logger.Instance.Log("Timeout while waiting to receive initial conference state from host", MessageSeverity.Error);
                return false;
            }
            response = _initialConferenceStateData;

            Logger.Instance.Log("Subscribed as viewer", MessageSeverity.Debug);
            SetConnectionState(ClientConnectionState.SubscribedAsViewer);
            // The subscribed gate is opened only after the host's state has arrived, so ordinary
            // sends block until then.
            _subscribedState.Set();

            return true;
        }

        /// <summary>
        /// Requires only the open channel, and still proceeds when TerminationPending is set, so
        /// the base finalizer and shutdown can unsubscribe.
        /// </summary>
        public override bool TryUnSubscribe()
        {
            if (WaitForReady(Operation.Unsubscribe))
            {
                try
                {
                    _clientProxy.Unsubscribe();
                    return true;
                }
                catch (Exception exception)
                {
                    Logger.Instance.Log(exception, MessageSeverity.Error);
                }
            }
            return false;
        }

        /// <summary>
        /// Serializes under the cached-state lock because the message may be the cached
        /// ConferenceState itself, whose HostProperties dictionary UpdateCachedConferenceState
        /// changes under the same lock.
        /// </summary>
        public override bool TrySendMessage(IRemoteMessage remoteMessage, MessageType messageType, out MessageFaultCode faultCode)
        {
            string serializedMessage = "";
            bool serialized;
            lock (_cachedConferenceStateLock)
            {
                serialized = MessageSerializer.SerializeToXmlString(remoteMessage, out serializedMessage);
            }
            if (!serialized)
            {
                Logger.Instance.Log("Unable to serialize outgoing message", MessageSeverity.Error);
                faultCode = MessageFaultCode.SendMessageMalformed;
                return false;
            }

            // The cache is updated before sending, so it keeps the new value even if the send
            // below fails.
            if (messageType == MessageType.InkConferenceProperty || messageType == MessageType.HostProperty)
            {
                UpdateCachedConferenceState(remoteMessage, messageType);
            }

            // SendMessageNotReady stays the result when no readiness check passes or an
            // unrecognised exception is caught.
            faultCode = MessageFaultCode.SendMessageNotReady;
            // For a ConferenceStateRequest, channel plus initialization suffice; if that check
            // fails, the OR falls through to the full SendMessage check. Other types always need
            // all three gates.
            if ((messageType == MessageType.ConferenceStateRequest && 
                WaitForReady(Operation.Subscribe)) ||
                WaitForReady(Operation.SendMessage))
            {
                try
                {
                    _clientProxy.SendMessage(serializedMessage);
                    faultCode = MessageFaultCode.SendMessageSuccess;
                    return true;
                }
                catch (FaultException<IllegalArgumentFault> exception)
                {
                    Logger.Instance.Log(exception, MessageSeverity.Error);
                    faultCode = MessageFaultCode.SendMessageMalformed;
                }
                catch (FaultException<ClientNotFoundFault>)
                {
                    Logger.Instance.Log("Side-by-side Lync client unresponsive - restarting proxy service");
                    // After the proxy restart the message is not resent; the caller sees
                    // SendMessageNotReady.
                    ReconnectAndRecoverConnectionState(true);
                    faultCode = MessageFaultCode.SendMessageNotReady;
                }
                catch (Exception exception)
                {
                    Logger.Instance.Log(exception, MessageSeverity.Error);
                }
            }
            return false;
        }

        /// <summary>
        /// The recipient is ignored and the message goes to the whole conference.
        /// </summary>
        public override bool TrySendMessage(string recipient, IRemoteMessage remoteMessage, MessageType messageType, out MessageFaultCode faultCode)
        {
            // Targeted messages not implemented
            return TrySendMessage(remoteMessage, messageType, out faultCode);
        }

        #endregion Client interface methods

        #region Connection setup

        /// <summary>
        /// Establish duplex connection
        /// </summary>
        private void OpenDuplexChannel()
        {
            // Wraps this object so that proxy callbacks arrive at OnMessage, OnLog and
            // OnForcedSignOut. The endpoint settings come from the application config, and the one
            // factory is reused for every channel created on reconnect.
            var ctx = new InstanceContext(this);
            _namedPipeBindingFactory = new DuplexChannelFactory<IRemoteInkProxy>(ctx, "NamedPipeBindingProxyServiceEndpoint");
            ConnectToService(false);
        }

        /// <summary>
        /// Up to 4 outer attempts, each possibly restarting the proxy, then up to 20 channel opens
        /// one second apart. After the first outer attempt fails, forceRestart becomes true, so
        /// later attempts always restart the proxy. The method returns false without error when
        /// TerminationPending is set.
        /// </summary>
        private bool ConnectToService(bool forceRestart)
        {
            const int maxConnectAttempts = 4;

            for (int i = 0; i < maxConnectAttempts; i++)
            {
                if (!ProxyStartupHelper.IsRemoteInkProxyRunning() || forceRestart) // Reuse/start proxy service
                {
                    Logger.Instance.Log("Restarting remote ink proxy service", MessageSeverity.Debug);
                    ProxyStartupHelper.RestartRemoteInkProxyService();
                }

                int tryCount = 0;
                while (++tryCount <= 20)
                {
                    if (TerminationPending) // Stop trying to connect if app terminating (i.e., user press ctrl +c)
                        return false;

                    try
                    {
                        // The two-minute operation timeout bounds each proxy call. Opened is
                        // hooked before Open so that CommOpened fires for this channel and sets
                        // the gate.
                        _clientProxy = _namedPipeBindingFactory.CreateChannel();
                        ((IClientChannel)_clientProxy).OperationTimeout = TimeSpan.FromMinutes(2);
                        ((IClientChannel)_clientProxy).Opened += CommOpened;
                        ((IClientChannel)_clientProxy).Open();
                    }
                    catch (Exception)
                    {
                        // When CreateChannel itself threw (Mono connects there), there is no
                        // channel to clean up.
                        Logger.Instance.Log("Client failed to open channel to proxy service. Retrying... (" + tryCount + "/20)");
                        // A channel that was created but failed to open is aborted and disposed
                        // before the next try.
                        if (_clientProxy != null)
                        {
                            ((IClientChannel)_clientProxy).Abort();
                            ((IClientChannel)_clientProxy).Dispose();
                        }
                        _clientProxy = null;
                        Thread.Sleep(1000);
                        continue;
                    }

                    Logger.Instance.Log("Connected to proxy service.", MessageSeverity.Debug);
                    ((IClientChannel)_clientProxy).Faulted += CommFaulted;
                    return true;
                }
                forceRestart = true;
            }

            Logger.Instance.Log(string.Format("Failed to connect to proxy service after {0} attempts.", maxConnectAttempts), MessageSeverity.Error);
            return false;
        }

        #endregion Connection setup

        #region Socket management

        // Fired when channel is reestablished after an error
        private void CommOpened(object sender, EventArgs e)
        {
            // Sets the first gate every WaitForReady checks.
            _channelOpenedState.Set();
        }

        // Fired when an error occurs on the channel
        private void CommFaulted(object sender, EventArgs e)
        {
            Logger.Instance.Log("Fault detected on WCF channel. Restarting proxy service.", MessageSeverity.Warning);
            // Does not force a restart: a proxy service that is still running is reused.
            ReconnectAndRecoverConnectionState(false);
        }

        /// <summary>
        /// Restart the proxy service and recover the last known ink server state
        /// </summary>
        private void ReconnectAndRecoverConnectionState(bool forceRestart)
        {
            // The channel gate is reset first so other threads' WaitForReady calls block (up to 45
            // seconds each) instead of using the dead channel. The 2-second pause gives the proxy
            // time to come back. The lock serializes this with OnForcedSignOut.
            lock (_reconnectLock)
            {
                _channelOpenedState.Reset();

                // Close bad channel and destroy channel object
                ((IClientChannel)_clientProxy).Abort();
                ((IClientChannel)_clientProxy).Dispose();
                _clientProxy = null;

                // Suppresses state recording and closes the initialized and subscribed gates until
                // the replay reopens them.
                this._isReconnecting = true;
                this._initializedState.Reset();
                this._subscribedState.Reset();

                // Give the foreign program a chance to reopen
                Thread.Sleep(2000);

                try
                {
                    // Reconnect to proxy service and recover connection state to subcribe as viewer
                    if (ConnectToService(forceRestart))
                    {
                        RecoverConnectionState();
                    }
                }
                finally
                {
                    // Cleared even when reconnection failed or recovery threw, so the next state
                    // change is recorded normally again.
                    _isReconnecting = false;
                }
            }
        }

        /// <summary>
        /// Restore specific connection state due to network or other WCF collision 
        /// (as opposed to complete reconnect initiated by proxy service)
        /// </summary>
        private void RecoverConnectionState()
        {
            // Maps the last stable state to a replay; an in-progress state such as
            // SubscribingAsHost is replayed like its completed form. The viewer replay delivers
            // the new ConferenceState XML through OnMessage with an empty source; by then the
            // waiting flag is cleared, so it reaches the subscribers.
            Logger.Instance.Log("Restoring to last known state: " + _lastStableConnectionState, MessageSeverity.Debug);
            switch (_lastStableConnectionState)
            {
                case ClientConnectionState.Disconnected:
                    return;
                case ClientConnectionState.Initializing:
                case ClientConnectionState.Initalized:
                    ReInitializeInkEndPointAfterFault();
                    break;
                case ClientConnectionState.SubscribingAsHost:
                case ClientConnectionState.SubscribedAsHost:
                    if (ReInitializeInkEndPointAfterFault())
                    {
                        if (!TrySubscribeHost(_inkEnabledAsHost, null))
                        {
                            Logger.Instance.Log("Failed to re-subscribe as host after WCF fault", MessageSeverity.Error);
                        }
                    }
                    break;
                case ClientConnectionState.SubscribingAsViewer:
                case ClientConnectionState.SubscribedAsViewer:
                    if (ReInitializeInkEndPointAfterFault())
                    {
                        string response;
                        if (TrySubscribeView(out response))
                        {   
                            // Notify client that they're being re-signed in
                            OnMessage("", response);
                        }
                        else
                        {
                            Logger.Instance.Log("Failed to re-subscribe as viewer after WCF fault", MessageSeverity.Error);
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Replays Initialize with the stored identity and a null password, logging failure so the
        /// caller can skip resubscribing.
        /// </summary>
        private bool ReInitializeInkEndPointAfterFault()
        {
            if (!InitializeInkEndPoint(_conferenceId, _userId, _clientType, null))
            {
                Logger.Instance.Log("Failed to re-initialize ink endpoint after WCF fault", MessageSeverity.Error);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Ignored during recovery, so the state being restored is not replaced by the intermediate
        /// states that the replayed calls report.
        /// </summary>
        private void SetConnectionState(ClientConnectionState state)
        {
            // Don't update state on reconnection attempt
            if (!this._isReconnecting)
                this._lastStableConnectionState = state;
        }

        private bool WaitForChannelOpen()
        {
            try
            {
                // Each gate wait is capped at 45 seconds; once Dispose has released the handles,
                // the ObjectDisposedException is treated as not ready.
                return _channelOpenedState.WaitOne(45000);
            }
            catch (ObjectDisposedException) // In case the user starts an overlay then immediately closes it again
            {
                return false;
            }
        }

        private bool WaitForInitialized()
        {
            try
            {
                return _initializedState.WaitOne(45000);
            }
            catch (ObjectDisposedException) // In case the user starts an overlay then immediately closes it again
            {
                return false;
            }
        }

        private bool WaitForSubscribed()
        {
            try
            {
                return _subscribedState.WaitOne(45000);
            }
            catch (ObjectDisposedException) // In case the user starts an overlay then immediately closes it again
            {
                return false;
            }
        }

        /// <summary>
        /// Checks the gates in sequence, each taking up to 45 seconds, so a SendMessage call can
        /// block up to about 135 seconds. TerminationPending fails every operation except
        /// Unsubscribe before any wait.
        /// </summary>
        private bool WaitForReady(Operation operation)
        {
            if (operation != Operation.SendMessage)
                Logger.Instance.Log("Waiting for ready state for operation: " + operation);

            if (TerminationPending && operation != Operation.Unsubscribe) // Still allow Unsubscribe message to finish if application terminating
                return false; 

            if (WaitForChannelOpen())
            {
                if (operation == Operation.Initialize || operation == Operation.Unsubscribe)
                    return true;
                else if (WaitForInitialized())
                {
                    if (operation == Operation.Subscribe)
                        return true;
                    else if (WaitForSubscribed() && operation == Operation.SendMessage)
                        return true;
                }
            }
            return false;
        }

        #endregion Socket management

        #region Helpers

        // Keep cached conference state up to date with property updates observed while proxying requests to sip server
        // to provide information to viewers who join late.
        private void UpdateCachedConferenceState(IRemoteMessage remoteMessage, MessageType messageType)
        {
            // Only a host that subscribed with properties has a cache; viewers return here.
            if (_cachedConferenceState == null)
                return;

            var stateChange = remoteMessage as StateChange;
            if (stateChange == null)
            {
                Logger.Instance.Log("Could not read state change message to update cached ConferenceState", MessageSeverity.Warning);
                return;
            }

            if (messageType == MessageType.InkConferenceProperty)
            {
                // The property name is compared in lower case, so "InkingStatus" also matches;
                // bool.TryParse accepts "True" or "false" in any case. Other InkConferenceProperty
                // names leave the cache unchanged.
                if (stateChange.PropertyName.ToLower() == "inkingstatus")
                {
                    bool inkStatus;
                    if (bool.TryParse(stateChange.PropertyValue, out inkStatus))
                    {
                        Logger.Instance.Log("Updated cached conference state: RemoteInkEnabled");
                        _cachedConferenceState.RemoteInkEnabled = inkStatus;
                    }
                    else
                    {
                        Logger.Instance.Log("Failed to parse remote ink enabled state from StateChange message", MessageSeverity.Warning);
                    }
                }
            }
            else if (messageType == MessageType.HostProperty)
            {
                if (!string.IsNullOrWhiteSpace(stateChange.PropertyName))
                {
                    // Shares the lock with serialization in TrySendMessage, so a ConferenceState
                    // reply never serializes a dictionary mid-change.
                    lock (_cachedConferenceStateLock)
                    {
                        // Adds a new key or replaces an existing one, so a property sent twice
                        // keeps only its latest value.
                        if (_cachedConferenceState.HostProperties.ContainsKey(stateChange.PropertyName))
                        {
                            _cachedConferenceState.HostProperties[stateChange.PropertyName] = stateChange.PropertyValue;
                        }
                        else
                        {
                            _cachedConferenceState.HostProperties.Add(stateChange.PropertyName, stateChange.PropertyValue);
                        }
                    }
                    Logger.Instance.Log("Updated cached conference state: " + stateChange.PropertyName);
                }
                else
                {
                    Logger.Instance.Log("Null or empty string while reading sprop.PropertyName", MessageSeverity.Warning);
                }
            }
        }

        #endregion

        /// <summary>
        /// Dispose. 
        /// Closes the WCF channel, aborts its factory and releases the wait handles.
        /// </summary>
        public override void Dispose()
        {
            // Disposes the channel, aborts the factory and disposes the three gates. Any later
            // gate wait then returns false through its ObjectDisposedException handler.
            Logger.Instance.Log("ProxyCommunication::Dispose");
            base.Dispose();

            if (_clientProxy != null)
            {
                ((IClientChannel)_clientProxy).Dispose();
                _clientProxy = null;
            }
            // Aborted rather than closed, so a duplex channel that does not close cannot hold up
            // disposal.
            _namedPipeBindingFactory.Abort();

            _channelOpenedState.Dispose();
            _initializedState.Dispose();
            _subscribedState.Dispose();
        }
    }
}
