/*
 * Connects the ink client to a remote ink service over WCF, subscribes it to a conference as host
 * or viewer, sends messages and deserializes incoming callback messages. A subscribe walks the
 * chain of server finders supplied by the factory. It builds a proxy for each address found and
 * runs the role-specific subscribe delegate until one succeeds, then caches the address that
 * worked. After a successful subscribe, and after every non-keep-alive send, a one-shot timer
 * sends keep-alive messages at half the binding's receive timeout. Calls share the proxy, the
 * hasSubscribed flag, the role and a failure count that changes the user id; the connection
 * details stored by InitializeInkEndPoint are needed before subscribing, and sending needs the
 * proxy a subscribe creates.
 */
using System;
using System.Configuration;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Timers;
using Smart.ConnectorForLync.Shared;
using LorlaVan.Server.Faults;
using LorlaVan.Shared;
using LorlaVan.Shared.ClientMessaging;
using LorlaVan.Shared.Logging;
using LorlaVan.Shared.Messaging;
namespace LorlaVan.Client.RemoteInkClient
{
	/// <summary>
	/// Allows RemoteInk to communicate with a RemoteInkService.
	/// </summary>
	public class ServerCommunication : AbstractServerCommunication, IRemoteInkCallback, IServerCommunication, IDisposable
	{
		#region Private
		private const string HEADER_NAMESPACE = "http://www.inkvendor.example/2012/03/18/RemoteInkService";
		/// <summary>
		/// Role held after the last successful subscribe; IsFatal reads it to decide whether a
		/// messaging fault aborts the channel, and TryUnSubscribe resets it to NOT_SUBSCRIBED.
		/// </summary>
		private enum SubscriptionState { NOT_SUBSCRIBED, VIEWER, HOST }
        /// <summary>
        /// One role-specific subscribe attempt run by TrySubscribe against each candidate server;
        /// the result lets TrySubscribe tell a CommunicationError, which moves on to the next
        /// finder, from failures that end the search.
        /// </summary>
        private delegate bool TrySubscribeDelegate(out SubscriptionResult result);	

	    private SubscriptionState subState;
		/// <summary>
		/// Current proxy, replaced for each server TrySubscribe tries and set to null by
		/// TryUnSubscribe; while it is null, sends return false.
		/// </summary>
		private IRemoteInk clientProxy;
		/// <summary>
		/// Set by the internal subscribe methods only after the server call returns and cleared by
		/// TryUnSubscribe; while it is set, further subscribes are refused.
		/// </summary>
		private bool hasSubscribed;

		/// <summary>
		/// One-shot keep-alive timer, recreated by ResetKeepAliveTimer and null while stopped.
		/// </summary>
		private Timer keepAliveTimer;
		private string conference;
		private string originalUserId;
		private string userPassword;
		/// <summary>
		/// Incremented when TryUnSubscribe gets past the channel-state check but does not complete
		/// the unsubscribe call; it feeds the userId suffix, and nothing in this class resets it.
		/// </summary>
		private int subscribeFailureCount;
		protected IServerFinderFactory serverFinderFactory;
		#endregion
		#region Public
        /// <summary>
        /// Id sent on subscribe: the original id until an unsubscribe has failed, then a numbered
        /// retry suffix, e.g. "ann" after two failed unsubscribes becomes "ann.retry2".
        /// </summary>
        private string userId
        {
            get 
            { 
                return (subscribeFailureCount == 0) ? 
                    originalUserId :
                    originalUserId + ".retry" + subscribeFailureCount;
            }
        }
		
		/// <summary>
		/// Stores the connection details as a standalone client. The finder factory may be null, in
		/// which case TrySubscribe makes a single attempt with a null address, which the base
		/// GetClientProxy turns into no proxy and a failed subscribe.
		/// </summary>
		public ServerCommunication(string conference, string userId, string userPassword, IServerFinderFactory serverFinderFactory )
		{
            InitializeInkEndPoint(conference
                                , userId
                                , ClientType.Standalone
                                , userPassword);

            this.serverFinderFactory = serverFinderFactory;
		}

		/// <summary>
		/// Callback from the service: the XML payload is deserialized and handed to the base
		/// dispatcher. Exceptions thrown while dispatching are logged instead of being thrown back
		/// into the callback. A payload that cannot be deserialized is logged, with its raw text at
		/// debug level.
		/// </summary>
		public void OnMessage(string source, string message)
		{
			IRemoteMessage remoteMessage;

			if (MessageSerializer.DeserializeXMLString(out remoteMessage, message))
			{
				try
				{
					base.OnMessage(source, remoteMessage);
				}
				catch (Exception ex)
				{
					Logger.Instance.Log("Internal error while receiving message from server!", ex, MessageSeverity.Error);
				}
			}
			else
			{
				Logger.Instance.Log("Unable to deserialize incoming callback message!", MessageSeverity.Error);
				Logger.Instance.Log("Message from: " + source + "\n" + message, MessageSeverity.Debug);
			}
		}

		#region AbstractServerCommunicationImplementation
		/// <summary>
		/// Store the connection information provided by the caller 
		/// </summary>
		/// <param name="conference"></param>
		/// <param name="userId"></param>
		/// <param name="userPassword"></param>
		/// <returns></returns>

        public override Boolean InitializeInkEndPoint(String conference, String userId, ClientType clientType, String userPassword)
        {
			// Only stores the values and opens no connection, so it always returns true.
			this.conference = conference;
			this.originalUserId = userId;
			this.userPassword = userPassword;

			return true;
		}

		/// <summary>
		/// Is the connection open.
		/// </summary>
		/// <returns></returns>
        public override Boolean IsConnectionOpened()
		{
			// True while a WCF proxy's channel is Opened, and whenever a non-WCF proxy is present;
			// false when there is no proxy.
			return (GetCommunicationState() == CommunicationState.Opened);
		}

		/// <summary>
		/// Subscribe as a host.
		/// </summary>
		/// <param name="inkEnabled"></param>
		/// <param name="hostProperties"></param>
		/// <returns></returns>
        public override Boolean TrySubscribeHost(Boolean inkEnabled, HostProperties hostProperties)
		{
			var success = false;

			// hasSubscribed stays set until TryUnSubscribe, so a second subscribe on a subscribed
			// instance returns false without contacting a server.
			if (!hasSubscribed)
			{
                // The lambda binds the role arguments so that TrySubscribe can repeat the same
                // host subscribe against each server the finder chain yields.
                TrySubscribeDelegate subscribeDelegate = (out SubscriptionResult result) => 
                                                this.TrySubscribeHostInternal(this.userId, inkEnabled, hostProperties, out result);
                success = TrySubscribe(subscribeDelegate);
			}

			// The role is recorded only on success, so a refused or failed attempt leaves the
			// previous state in place.
			if (success)
			{
				subState = SubscriptionState.HOST;
			}

			return success;
		}

		/// <summary>
		/// Subscribe as a viewer.
		/// </summary>
		/// <param name="response"></param>
		/// <returns></returns>
        public override Boolean TrySubscribeView(out String response)
		{
            Boolean success = false;
            // Captured by the lambda because out parameters cannot be used inside one; it stays
            // null unless a subscribe succeeded and is copied to response either way.
            string tempResponse = null;

			if (!hasSubscribed)
			{
                TrySubscribeDelegate subscribeDelegate = (out SubscriptionResult result) => 
                                            this.TrySubscribeViewInternal(this.userId, out tempResponse, out result);
                success = TrySubscribe(subscribeDelegate);
			}

            response = tempResponse;
			
			if (success)
			{
				subState = SubscriptionState.VIEWER;
			}

			return success;
		}

		/// <summary>
		/// Unsubscribe
		/// </summary>
		/// <returns></returns>
		public override bool TryUnSubscribe()
		{
			// The timer is stopped first so that no keep-alive is sent on a channel that is being
			// torn down.
			StopKeepAliveTimer();

			var state = GetCommunicationState();

			if (state == CommunicationState.Closing
				|| state == CommunicationState.Closed
				|| state == CommunicationState.Faulted)
			{
				// A closing, closed or faulted channel cannot carry the call; this return leaves
				// subState and the failure counter untouched, but releases the proxy and allows a
				// new subscribe.
				Abort();
				hasSubscribed = false;
				return false;
			}

			var result = false;

			// Each listed exception type is logged and leaves result false; any other exception
			// propagates after the finally block runs, skipping the counter and role updates
			// below.
			try
			{
				// Unsubscribe is only sent when a subscribe succeeded and a proxy exists;
				// otherwise result stays false and the failure counter still rises.
				if (hasSubscribed && (clientProxy != null))
				{
					Logger.Instance.Log(string.Format("Unsubscribe from conference '{0}'", conference), MessageSeverity.Debug);

					if (clientProxy == null)
					{
						return false;
					}

					clientProxy.UnSubscribe(conference);

					result = true;
				}
			}
			catch (FaultException<SubscriptionFault> subfault)
			{
				LogFault("An error occurred while unsubscribing", subfault);
			}
			catch (FaultException fault)
			{
				Logger.Instance.Log("A fault occurred while unsubscribing", fault, MessageSeverity.Error);
			}
			catch (CommunicationException commEx)
			{
				Logger.Instance.Log("Unable to unsubscribe!", commEx, MessageSeverity.Error);
			}
			catch (InvalidOperationException invalidOpEx)
			{
				Logger.Instance.Log("Unable to unsubscribe due to invalid operation!", invalidOpEx, MessageSeverity.Error);
			}
			catch (TimeoutException timeoutEx)
			{
				Logger.Instance.Log("Unable to unsubscribe due to TimeoutException!", timeoutEx, MessageSeverity.Error);
			}
			finally
			{
				// The proxy is released and dropped whether or not the call succeeded, so later
				// sends return false until a new subscribe creates one.
				Abort();
				clientProxy = null;
				hasSubscribed = false;
			}

			// A failed unsubscribe raises the counter, so the next subscribe uses a new
			// retry-suffixed user id.
			if (!result)
			{
				++subscribeFailureCount;
			}

		    subState = SubscriptionState.NOT_SUBSCRIBED;

			return result;
		}

		/// <summary>
		/// Sends a message to all users registered to the current 'conference'.
		/// </summary>
		/// <param name="remoteMessage"></param>
		/// <param name="messageType"></param>
		/// <param name="faultCode"></param>
		/// <returns></returns>
        public override Boolean TrySendMessage(IRemoteMessage remoteMessage, MessageType messageType, out MessageFaultCode faultCode)
        {
            // Set up front so that every early return reports None; only a MessagingFault changes
            // it.
            faultCode = MessageFaultCode.None;

            // With no proxy, GetCommunicationState reports Closed, so this check also covers the
            // unsubscribed case.
            if (GetCommunicationState() != CommunicationState.Opened)
            {
                return false;
            }

            var tmpMessage = "";

            // Keep-alives carry an empty string and skip serialization, so remoteMessage may be
            // null for them, as the timer handler passes.
            if (messageType != MessageType.KeepAlive)
            {
                if (!MessageSerializer.SerializeToXmlString(remoteMessage, out tmpMessage))
                {
                    Logger.Instance.Log("Unable to serialize outgoing message!", MessageSeverity.Error);
                    return false;
                }
            }

            var success = false;

            try
            {
				if (clientProxy == null)
				{
					return false;
				}

                clientProxy.SendMessage(conference, tmpMessage, (int)messageType);
                
                // Real traffic counts as activity, so the keep-alive countdown restarts from zero;
                // keep-alives leave restarting to OnKeepAliveTimerElapsed.
                if (messageType != MessageType.KeepAlive)
                {
                    ResetKeepAliveTimer();
                }

                success = true;
            }
            catch (FaultException<MessagingFault> messageFault)
            {
                // The fault detail's error code is returned to the caller as a MessageFaultCode,
                // and IsFatal decides from the current role whether the channel is aborted.
                faultCode = (MessageFaultCode)messageFault.Detail.ErrorCode;

                var sb = new System.Text.StringBuilder();

                sb.AppendLine("A MessagingFault occurred while sending a Message");
                sb.AppendLine("Message: " + messageFault.Message);
                sb.AppendLine("Message Type: " + messageFault.Detail.MessageType);
                sb.AppendLine("ErrorCode: " + messageFault.Detail.ErrorCode);

                Logger.Instance.Log(sb.ToString(), MessageSeverity.Error);

                if (IsFatal(remoteMessage, faultCode))
                {
                    Abort();
                }
            }
            catch (FaultException fault)
            {
                // An untyped fault always aborts the channel, while communication errors and
                // timeouts below are only logged and leave the proxy as it is.
                Logger.Instance.Log("A fault occurred while messaging", fault, MessageSeverity.Error);

                Abort();
            }
            catch (CommunicationException commEx)
            {
                Logger.Instance.Log("Unable to send serialized message!", commEx, MessageSeverity.Error);
            }
            catch (TimeoutException timeoutEx)
            {
                Logger.Instance.Log("Timeout while sending serialized message!", timeoutEx, MessageSeverity.Error);
            }

            return success;
        }

		/// <summary>
		/// Sends a message to a single recipient in the current 'conference'.
		/// </summary>
		/// <param name="remoteMessage"></param>
		/// <param name="messageType"></param>
		/// <param name="recipient"></param>
		/// <param name="faultCode"></param>
		/// <returns></returns>
        public override Boolean TrySendMessage(String recipient, IRemoteMessage remoteMessage, MessageType messageType, out MessageFaultCode faultCode)
        {
			// Without a proxy (before subscribe or after unsubscribe) there is no channel to send on.
			if (clientProxy == null)
			{
				faultCode = MessageFaultCode.None;
				return false;
			}

			// The header is added inside an OperationContextScope on the proxy's channel, so it
			// applies only to the send made by the nested TrySendMessage before the scope is
			// disposed; the cast throws if the proxy is another IRemoteInk implementation.
			using (var scope = new OperationContextScope(((RemoteInkServiceClient)clientProxy).InnerChannel))
			{
				// The recipient travels as the InkRecipient message header in HEADER_NAMESPACE,
				// not as a parameter of SendMessage.
				var header = MessageHeader.CreateHeader("InkRecipient", HEADER_NAMESPACE, recipient);
				OperationContext.Current.OutgoingMessageHeaders.Add(header);

				return TrySendMessage(remoteMessage, messageType, out faultCode);
			}
        }
		#endregion AbstractServerCommunicationImplementation

		/// <summary>
		/// Builds one multi-line error entry from the SubscriptionFault detail; both the subscribe
		/// and the unsubscribe paths use it.
		/// </summary>
		private void LogFault(string headerText, FaultException<SubscriptionFault> subfault)
		{
			var sb = new System.Text.StringBuilder();

			sb.AppendLine(headerText);
			sb.AppendLine("Message: " + subfault.Message);
			sb.AppendLine("User: " + subfault.Detail.UserId);
			sb.AppendLine("Conference: " + subfault.Detail.ConferenceId);
			sb.AppendLine("ErrorCode: " + subfault.Detail.ErrorCode);

			Logger.Instance.Log( sb.ToString(), MessageSeverity.Error);
		}

		/// <summary>
		/// Aborts the channel only for WCF proxies; other IRemoteInk implementations and a null
		/// proxy are left alone, and the proxy reference itself is kept.
		/// </summary>
		private void Abort()
		{
			if (clientProxy is RemoteInkServiceClient)
			{
				((RemoteInkServiceClient)clientProxy).Abort();
			}
		}

        /// <summary>
        /// Performs one host subscribe on the current proxy and classifies the outcome for
        /// TrySubscribe. Success sets hasSubscribed. Fault aborts the channel and ends the search.
        /// CommunicationError moves on to the next finder. Failure covers everything else,
        /// including no proxy, a serialization failure and a timeout.
        /// </summary>
        private Boolean TrySubscribeHostInternal(String userid, Boolean inkEnabled, HostProperties hostProperties, out SubscriptionResult result)
        {
            var success = false;
            result = SubscriptionResult.Failure;

            try
            {
                if (!hasSubscribed && clientProxy != null)
                {
                    Logger.Instance.Log(string.Format("Subscribe as host.  Conference '{0}' User '{1}'", conference, userid), MessageSeverity.Debug);

                    string serializedHostProperties;

                    if (!MessageSerializer.SerializeToXmlString(hostProperties, out serializedHostProperties))
                    {
                        Logger.Instance.Log("Unable to serialize host properties!", MessageSeverity.Error);
                        return false;
                    }

					if (clientProxy == null)
					{
						return false;
					}

                    // hasSubscribed is set only after this call returns, so any exception leaves
                    // it false.
                    clientProxy.SubscribeHost( conference, userid, inkEnabled, serializedHostProperties);

                    success = true;
                    result = SubscriptionResult.Success;
                    hasSubscribed = true;
                }
            }
            catch (FaultException<SubscriptionFault> subfault)
            {
                result = SubscriptionResult.Fault;
                LogFault("An error occurred while subscribing", subfault);
                Abort();
            }
            catch (FaultException fault)
            {
                result = SubscriptionResult.Fault;
                Logger.Instance.Log("A fault occurred while subscribing", fault, MessageSeverity.Error);
                Abort();
            }
            catch (CommunicationException commEx)
            {
                result = SubscriptionResult.CommunicationError;
                Logger.Instance.Log("Unable to subscribe as host!", commEx, MessageSeverity.Error);
            }
            catch (TimeoutException timeoutEx)
            {
                Logger.Instance.Log("Timeout while subscribing as host!", timeoutEx, MessageSeverity.Error);
            }

            return success;
        }

		/// <summary>
		/// Viewer counterpart of TrySubscribeHostInternal with the same result classification;
		/// response holds the service's reply only when the call returns.
		/// </summary>
		private Boolean TrySubscribeViewInternal(string userid, out string response, out SubscriptionResult result)
		{
			var success = false;
            response = null;
			result = SubscriptionResult.Failure;

			try
			{
				if (!hasSubscribed && (clientProxy != null))
				{
					Logger.Instance.Log(string.Format("Subscribe as viewer.  Conference '{0}' User '{1}'", conference, userid), MessageSeverity.Debug);

					if (clientProxy == null)
					{
						return false;
					}

					response = clientProxy.SubscribeView(conference, userid );

					success = true;
					result = SubscriptionResult.Success;
					hasSubscribed = true;
				}
			}
			catch (FaultException<SubscriptionFault> subfault)
			{
				result = SubscriptionResult.Fault;
				LogFault("An error occurred while subscribing", subfault);
				Abort();
			}
			catch (FaultException fault)
			{
				result = SubscriptionResult.Fault;
				Logger.Instance.Log("A fault occurred while subscribing", fault, MessageSeverity.Error);
				Abort();
			}
			catch (CommunicationException commEx)
			{
				result = SubscriptionResult.CommunicationError;
				Logger.Instance.Log("Unable to subscribe as viewer!", commEx, MessageSeverity.Error);
			}
			catch (TimeoutException timeoutEx)
			{
				Logger.Instance.Log("Timeout while subscribing as viewer!", timeoutEx, MessageSeverity.Error);
			}

			return success;
		}

        /// <summary>
        /// Walks the finder chain: each found address gets a fresh proxy and one attempt, a
        /// CommunicationError moves on to the fallback, and any other failure returns false at
        /// once. For example, with cache, SRV and prompt finders, a cached address whose connection
        /// throws a CommunicationException falls back to SRV lookup; if SRV finds nothing it is
        /// skipped without connecting, and the prompt is tried last.
        /// </summary>
        private Boolean TrySubscribe( TrySubscribeDelegate subscribeAsRole )
		{
			var success = false;

            // track our place while walking the linked list of finders.
            IServerFinder currFinder = null;
            // The cancel history is shared per conference and outlives this call, so a user's
            // cancel also suppresses cancelable finders on later subscribes to the same
            // conference.
            var cancelHistory = CancelHistory.Instance;
            if (serverFinderFactory != null)
            {
                currFinder = serverFinderFactory.GetFinderChain();
            }

            // we're done is currFinder is null, or success == true

            do
            {
                var cancelableFinder = currFinder as ICancelable;
                var isCancelable = cancelableFinder != null;

                // skip cancelable finders once the user has canceled for this conference
                if (!isCancelable || !cancelHistory.Contains(conference))
                {
                    EndpointAddress serverEndpointAddress = null;

                    if (currFinder != null)
                    {
                        serverEndpointAddress = currFinder.Find();

                        if (isCancelable && cancelableFinder.FindWasCanceled)
                        {
                            // remember that the user clicked cancel 
                            cancelHistory.Cancel(conference);
                        }
                    }

                    // Do connect attempt if
                    //  - there's a valid end point address
                    //  - currFinder is null
                    //  - currFinder is the last finder in the chain
                    if (serverEndpointAddress != null || currFinder == null || currFinder.Fallback == null)
                    {
                        try
                        {
                            // The proxy of a server that failed before is released first.
                            Abort();
                            // The new proxy is stored before the attempt because the role delegate
                            // reads clientProxy instead of taking it as an argument.
                            clientProxy = GetClientProxy(serverEndpointAddress);
                        }
                        catch (ConfigurationErrorsException ce)
                        {
                            Logger.Instance.Log("Error getting client proxy!", ce, MessageSeverity.Error);
                            return false;
                        }

                        SubscriptionResult subscriptionResult;
                        success = subscribeAsRole(out subscriptionResult);

                        // CommunicationErrors are non-fatal (typically Host-not-found)
                        if (!success && subscriptionResult != SubscriptionResult.CommunicationError)
                        {
                            return false;
                        }

                        if (success)
                        {
                            // cache connection
                            if (serverFinderFactory != null)
                            {
                                // The factory supplies the cache object, and the factory's
                                // GetCache returns null when caching is disabled in configuration,
                                // so nothing is stored then.
                                var serverFinderCache = serverFinderFactory.GetCache();
                                if (serverFinderCache != null)
                                {
                                    serverFinderCache.Cache(serverEndpointAddress);
                                }
                            }
                        }
                    }
                }
                
                // Once a cancelable finder has been canceled for this conference, the walk ends
                // here even if later finders exist, including when an earlier cancel made this
                // pass skip the finder.
                if (isCancelable && cancelHistory.Contains(conference))
                {
                    currFinder = null;
                }
                else if (!success && currFinder != null)
                {
                    currFinder = currFinder.Fallback;
                }
                
            } while (!success && currFinder != null);

            // keep long session connections alive
			if (success)
			{
				// The first keep-alive therefore goes out one interval after subscribing, unless a
				// message is sent earlier.
				ResetKeepAliveTimer();
			}

			return success;
		}

		/// <summary>
		/// Decides whether a MessagingFault aborts the channel. A viewer survives only the
		/// Permission and WrongHost codes. A host survives only when the failed message was an
		/// AnnotationAcknowledgement, whatever the code. When not subscribed, nothing is fatal.
		/// </summary>
		private bool IsFatal(IRemoteMessage remoteMessage, MessageFaultCode faultCode)
		{
			var failed = false;

			switch (subState)
			{
				case SubscriptionState.VIEWER:

					failed = ((faultCode != MessageFaultCode.Permission)
						&& (faultCode != MessageFaultCode.WrongHost));

					break;
				case SubscriptionState.HOST:

					failed = !(remoteMessage is AnnotationAcknowledgement);

					break;
				default:
					break;
			}

			return failed;
		}

        protected virtual CommunicationState GetCommunicationState()
        {
            // Without a proxy there is no channel; non-WCF proxies have no channel state and are
            // treated as always open.
            if (clientProxy == null)
            {
                return CommunicationState.Closed;
            }

            return (clientProxy is RemoteInkServiceClient) ? 
                ((RemoteInkServiceClient)this.clientProxy).State
                : CommunicationState.Opened;
        }

		/// <summary>
		/// Available only for ClientBase-derived proxies; otherwise it logs and returns null, which
		/// makes KeepAliveInterval fall back to its default.
		/// </summary>
		protected virtual Binding Binding
		{
			get
			{
				Binding retBinding = null;

				var clientBase = clientProxy as ClientBase<IRemoteInk>;

				if (clientBase != null)
				{
					retBinding = clientBase.Endpoint.Binding;
				}
				else
				{
					Logger.Instance.Log("Unable to get binding from endpoint", MessageSeverity.Error);
				}

				return retBinding;
			}
		}

        /// <summary>
        /// Each proxy gets an InstanceContext on this object, so service callbacks arrive in
        /// OnMessage. Binding settings come from the configured client endpoint and the address
        /// from the finder. With a null address the base version returns null.
        /// </summary>
        protected virtual IRemoteInk GetClientProxy(EndpointAddress serverEndpointAddress)
        {
            var context = new InstanceContext(this);

            IRemoteInk tmpClientProxy = null;

            if (serverEndpointAddress != null)
            {
                tmpClientProxy = new RemoteInkServiceClient(context, Config.EndpointConfigurationName, serverEndpointAddress.Uri.ToString());
            }

            // classes derived from ServerCommunication can override this
            // to return their own IRemoteInk implementations.

            return tmpClientProxy;
        }

		protected virtual double KeepAliveInterval
		{
			get
			{
				// Half the binding's receive timeout, e.g. a 10-minute ReceiveTimeout gives 300000
				// ms; without a binding it defaults to five minutes.
				var milliseconds = new TimeSpan(0, 5, 0).TotalMilliseconds;
				var binding = Binding;

				if (binding != null)
				{
					milliseconds = (binding.ReceiveTimeout.TotalMilliseconds) / 2;
				}
				else
				{
					Logger.Instance.Log("Unable to get keep alive interval (no binding available)", MessageSeverity.Error);
				}

				return milliseconds;
			}
		}

		/// <summary>
		/// Unhooks and disposes the timer; an Elapsed already in flight from the old timer will not
		/// restart it, because the handler only restarts the timer still stored in keepAliveTimer.
		/// </summary>
		protected virtual void StopKeepAliveTimer()
		{
			if (keepAliveTimer != null)
			{
				if (keepAliveTimer.Enabled)
				{
					keepAliveTimer.Stop();
				}

				keepAliveTimer.Elapsed -= OnKeepAliveTimerElapsed;
				keepAliveTimer.Dispose();
				keepAliveTimer = null;
			}
		}

		protected virtual void OnKeepAliveTimerElapsed(object source, ElapsedEventArgs e)
		{
			MessageFaultCode fault;

			// Keep-alives go through the broadcast TrySendMessage with a null message, which is
			// never serialized for this message type.
			if (TrySendMessage(null, MessageType.KeepAlive, out fault))
			{
				Logger.Instance.Log("Sent keep-alive", MessageSeverity.Debug);
			}
			else
			{
				Logger.Instance.Log("Failed to send keep-alive", MessageSeverity.Error);
			}

			// AutoReset is off, so the timer is restarted here after each send, failed or not,
			// unless another thread stopped or replaced it meanwhile.
			var timer = keepAliveTimer;
			if (timer == source)
			{
				timer.Start();
			}
		}

		protected virtual void ResetKeepAliveTimer()
		{
			StopKeepAliveTimer();

			try
			{
				// If the Timer rejects the interval, the setter throws; the timer is then
				// discarded, TryStartKeepAliveTimer finds nothing to start, and no keep-alives
				// run.
				keepAliveTimer = new Timer();
				keepAliveTimer.Interval = KeepAliveInterval;
				keepAliveTimer.Elapsed += OnKeepAliveTimerElapsed;
				// Each Elapsed fires once, and the handler restarts the timer after its send, so
				// keep-alive sends from this timer never overlap.
				keepAliveTimer.AutoReset = false;
			}
			catch (ArgumentException argEx)
			{
				Logger.Instance.Log(string.Format("Invalid keep alive timer interval: '{0}'", KeepAliveInterval), argEx, MessageSeverity.Error);
				StopKeepAliveTimer();
			}

			TryStartKeepAliveTimer();
		}

		/// <summary>
		/// Returns false when there is no timer or when Start rejects the interval; the log message
		/// reads the interval again.
		/// </summary>
		protected virtual bool TryStartKeepAliveTimer()
		{
			var started = false;

			try
			{
				if (keepAliveTimer != null)
				{
					keepAliveTimer.Start();
					started = true;
				}
			}
			catch (ArgumentOutOfRangeException aore)
			{
				Logger.Instance.Log(string.Format("KeepAlive timer created with invalid interval '{0}'. No keep-alives will be sent.", KeepAliveInterval), aore, MessageSeverity.Error);
			}

			return started;
		}

		#endregion
	}
}
