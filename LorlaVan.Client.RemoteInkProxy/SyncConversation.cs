using System;
using System.Collections.Generic;
using System.Security.Principal;
using System.Threading;
using System.Timers;
using Microsoft.Lync.Model;
using Microsoft.Lync.Model.Conversation;
using Smart.ConnectorForLync.Shared;
using LorlaVan.Shared;
using LorlaVan.Shared.Logging;

namespace LorlaVan.Client.RemoteInkProxy
{
    /// <summary>
    /// Fault Contract for an error in the synchronous wrapper.
    /// </summary>
    public class SendIMNotInvokableException : Exception
    { }

    /// <summary>
    /// Fault Contract for an error in the synchronous wrapper.
    /// </summary>
    public class ConversationStateException : Exception
    {
        /// <summary>
        /// The state name becomes the exception message, so logs show which state the conversation
        /// was in.
        /// </summary>
        public ConversationStateException(ConversationState state, Exception innerException)
            : base(state.ToString(), innerException)
        { }
    }

    /// <summary>
    /// Base class for synchronous utility classes
    /// </summary>
    internal abstract class SyncRequest
    {
        /// <summary>
        /// How long the manual reset event should wait before returning back to the caller.
        /// </summary>
        private TimeSpan _span;
        /// <summary>
        /// The manual reset event used to block the thread when running in synchronous mode.
        /// </summary>
        protected ManualResetEvent _event = new ManualResetEvent(false);

        /// <summary>
        /// The callback exception which can be thrown once the synchronous waiting completes
        /// </summary>
        protected Exception _cbEx;

        /// <summary>
        /// Initializes a new instance of the SyncRequest class.
        /// </summary>
        public SyncRequest(TimeSpan span)
        {
            _span = span;
        }

        /// <summary>
        /// The finalizer is the only place the event is disposed, and this class has no Dispose
        /// method.
        /// </summary>
        ~SyncRequest()
        {
            _event.Dispose();
        }

        /// <summary>
        /// Performs any tasks before waiting on the manual reset event.
        /// </summary>
        protected abstract void Before();

        /// <summary>
        /// Waits on the event.
        /// </summary>
        protected void Wait()
        {
            // The wait is bounded by the span, and a TimeoutException is thrown if no callback
            // sets the event in time.
            if (!_event.WaitOne(_span))
            {
                throw new TimeoutException();
            }
        }

        /// <summary>
        /// Runs the synchronous method.
        /// </summary>
        public void Run()
        {
            // After runs even when Before or Wait throws, so event handlers are always
            // unsubscribed.
            try
            {
                Before();
                Wait();
            }
            finally
            {
                // If After throws, that exception replaces the callback exception, because the
                // rethrow below never runs.
                After();

                // The callback exception replaces a TimeoutException or an exception from Before.
                if (_cbEx != null)
                {
                    // If the callback exception is not null, there was a problem during processing
                    // of the end method. Rethrow the callback exception which will preserve the
                    // original stack trace.
                    System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(_cbEx).Throw();
                }
            }
        }

        /// <summary>
        /// Performs any tasks after waiting on the manual reset event.
        /// </summary>
        protected virtual void After()
        {

        }
    }

    /// <summary>
    /// Utility class for a synchronous wrapper of asynchronous methods.
    /// </summary>
    internal class SyncAsyncRequest : SyncRequest
    {
        private AsyncAction _begin;
        private Action<IAsyncResult> _end;

        /// <summary>
        /// Initializes a new instance of the SyncAsyncRequest class.
        /// </summary>
        public SyncAsyncRequest(AsyncAction begin, Action<IAsyncResult> end, TimeSpan span)
            : base(span)
        {
            _begin = begin;
            _end = end;
        }

        /// <summary>
        /// Implements the SyncRequest class abstract method. Performs any tasks before waiting on the manual
        /// reset event.
        /// </summary>
        protected override void Before()
        {
            // The end delegate runs on the callback thread, and its exception is stored for Run to
            // rethrow on the caller thread. The event is set even when the end delegate fails, so
            // the caller is never left waiting for the full timeout.
            _begin((ar) =>
            {
                try
                {
                    _end(ar);
                }
                catch (Exception ex)
                {
                    _cbEx = ex;
                }
                _event.Set();
            }, null);
        }
    }

    /// <summary>
    /// Utility class for a synchronous wrapper of asynchronous SignIn methods.
    /// </summary>
    internal class SignInRequest : SyncAsyncRequest
    {
        private LyncClient _client;
        private bool _credentialsRequested;

        /// <summary>
        /// Initializes a new instance of the SignInRequest class, which signs in as userUri.
        /// </summary>
        public SignInRequest(LyncClient client, SignInAction signIn, Action<IAsyncResult> end, TimeSpan span, string userUri)
            : base((callback, state) => signIn(userUri, null, null, callback, state), end, span)
        {
            _client = client;
        }

        /// <summary>
        /// Implements the SyncRequest class abstract method. Performs any tasks before waiting on the manual
        /// reset event.
        /// </summary>
        protected override void Before()
        {
            // The handler is subscribed before the begin call, so a credential prompt raised
            // during sign-in is not missed.
            _client.CredentialRequested += new EventHandler<CredentialRequestedEventArgs>(CredentialRequested);
            base.Before();
        }

        /// <summary>
        /// Overrides the SyncRequest class virtual method. Performs any tasks after waiting on the manual
        /// reset event.
        /// </summary>
        protected override void After()
        {
            // Unsubscribing needs a new delegate that matches the same method and target. Delegate
            // equality makes this remove the earlier subscription.
            _client.CredentialRequested -= new EventHandler<CredentialRequestedEventArgs>(CredentialRequested);
            if (_credentialsRequested)
            {
                // A credential request counts as a failed sign-in, and its exception is thrown
                // from the finally block in Run.
                throw new InvalidCredentialsException();
            }
            base.After();
        }

        private void CredentialRequested(object sender, CredentialRequestedEventArgs e)
        {
            _credentialsRequested = true;
            // Setting the event ends the wait early instead of waiting for the sign-in callback.
            _event.Set();
        }
    }

    /// <summary>
    /// Utility class for synchronous creation of conversations.
    /// </summary>
    internal class ConversationRequest : SyncRequest
    {
        private LyncClient _client;
        private ConversationAction _action;
        private Conversation _conversation;
        private readonly List<Conversation> _added = new List<Conversation>();

        public Conversation Conversation { get { return _conversation; } }

        /// <summary>
        /// Initializes a new instance of the ConversationRequest class.
        /// </summary>
        public ConversationRequest(LyncClient client, ConversationAction action, TimeSpan span)
            : base(span)
        {
            _client = client;
            _action = action;
        }

        /// <summary>
        /// Implements the SyncRequest class abstract method. Performs any tasks before waiting on the manual
        /// reset event.
        /// </summary>
        protected override void Before()
        {
            // The handler is subscribed before the action runs, because ConversationAdded may fire
            // during the call. Conversations added before the action returns are kept, so the one
            // it created still releases the wait.
            _client.ConversationManager.ConversationAdded += new EventHandler<ConversationManagerEventArgs>(ConversationAdded);
            Conversation conversation = _action();
            lock (_added)
            {
                _conversation = conversation;
                if (_added.Contains(conversation))
                {
                    _event.Set();
                }
            }
        }

        /// <summary>
        /// Overrides the SyncRequest class virtual method. Performs any tasks after waiting on the manual
        /// reset event.
        /// </summary>
        protected override void After()
        {
            _client.ConversationManager.ConversationAdded -= new EventHandler<ConversationManagerEventArgs>(ConversationAdded);
        }

        private void ConversationAdded(object sender, ConversationManagerEventArgs e)
        {
            // Only the conversation this request created releases the wait, and other added
            // conversations are ignored.
            lock (_added)
            {
                if (_conversation == null)
                {
                    _added.Add(e.Conversation);
                }
                else if (e.Conversation.Equals(_conversation))
                {
                    _event.Set();
                }
            }
        }
    }

    /// <summary>
    /// Utility class for the synchronous addition of participants.
    /// </summary>
    internal class ParticipantRequest : SyncRequest
    {
        private Conversation _conversation;
        private Contact _participant;

        /// <summary>
        /// Initializes a new instance of the ParticipantRequest class.
        /// </summary>
        public ParticipantRequest(Conversation conversation, Contact participant, TimeSpan span)
            : base(span)
        {
            _conversation = conversation;
            _participant = participant;
        }

        /// <summary>
        /// Implements the SyncRequest class abstract method. Performs any tasks before waiting on the manual
        /// reset event.
        /// </summary>
        protected override void Before()
        {
            // The handler is attached before AddParticipant so an immediate ParticipantAdded event
            // is still seen.
            _conversation.ParticipantAdded += new EventHandler<ParticipantCollectionChangedEventArgs>(Conversation_ParticipantAdded);
            _conversation.AddParticipant(_participant);
        }

        /// <summary>
        /// Overrides the SyncRequest class virtual method. Performs any tasks after waiting on the manual
        /// reset event.
        /// </summary>
        protected override void After()
        {
            _conversation.ParticipantAdded -= new EventHandler<ParticipantCollectionChangedEventArgs>(Conversation_ParticipantAdded);
        }

        private void Conversation_ParticipantAdded(object source, ParticipantCollectionChangedEventArgs data)
        {
            // Contacts are matched by equality, and additions of other contacts do not end the
            // wait.
            if (data.Participant.Contact.Equals(_participant))
            {
                _event.Set();
            }
        }
    }

    /// <summary>
    /// Utility class for synchronous waiting on conversation state.
    /// </summary>
    internal class ConversationStateRequest : SyncRequest
    {
        private Conversation _conversation;
        private ConversationState _state;

        /// <summary>
        /// Initializes a new instance of the ConversationStateRequest class.
        /// </summary>
        public ConversationStateRequest(Conversation conversation, ConversationState state, TimeSpan span)
            : base(span)
        {
            _conversation = conversation;
            _state = state;
        }

        /// <summary>
        /// Implements the SyncRequest class abstract method. Performs any tasks before waiting on the manual
        /// reset event.
        /// </summary>
        protected override void Before()
        {
            _conversation.StateChanged += new EventHandler<ConversationStateChangedEventArgs>(Conversation_StateChanged);
            // The current state is checked after subscribing, so a state reached before the
            // subscription still ends the wait.
            CheckExpectedState(_conversation.State, false);
        }

        /// <summary>
        /// Overrides the SyncRequest class virtual method. Performs any tasks after waiting on the manual
        /// reset event.
        /// </summary>
        protected override void After()
        {
            _conversation.StateChanged -= new EventHandler<ConversationStateChangedEventArgs>(Conversation_StateChanged);
        }

        private void Conversation_StateChanged(object sender, ConversationStateChangedEventArgs e)
        {
            CheckExpectedState(e.NewState, true);
        }

        /// <summary>
        /// A Terminated state found by the initial check throws at once. When it arrives through
        /// the event, the exception is stored for Run to rethrow, because throwing inside a library
        /// event handler would not reach the caller.
        /// </summary>
        private void CheckExpectedState(ConversationState state, bool callBack)
        {
            if (state == _state)
                _event.Set();

            else if (state == ConversationState.Terminated)
            {
                if (callBack)
                {
                    _cbEx = new ConversationTerminatedException();
                    _event.Set();
                }
                else
                {
                    throw new ConversationTerminatedException();
                }
            }   
        }
    }

    /// <summary>
    /// Fault Contract for a credential error in the synchronous wrapper.
    /// </summary>
    public class InvalidCredentialsException : Exception
    { }

    /// <summary>
    /// Fault Contract for an end of conversation error in the synchronous wrapper.
    /// </summary>
    public class ConversationTerminatedException : Exception
    { }

    /// <summary>
    /// Wraps the Lync Conversation Object to provide synchronous calls.
    /// </summary>
    public class SyncConversation : ISyncConversation, IDisposable
    {
        /// <summary>
        /// The field is volatile because Dispose can run from the ConversationRemoved event thread
        /// or from the finalizer while other threads are reading it.
        /// </summary>
        private volatile Conversation _conversation;
        private LyncClient _lyncClient;
        private ThreadSafeSingleShotGuard _disposed = new ThreadSafeSingleShotGuard();

        private OnMessageReceived _messageReceived;
        private OnParticipantAdded _participantAdded;

        ~SyncConversation()
        {
            // The finalizer runs the same cleanup, and the single-shot guard keeps it from running
            // twice.
            Dispose(false);
        }

        /// <summary>
        /// Cleans up used resources.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Handles the dispose operation.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            // Only the first call gets past the guard, so End and the unsubscribe run at most
            // once, even when calls race.
            if (_disposed.CheckAndSetFirstCall)
            {
                Logger.Instance.Log("Sync conversation starts disposing");
                     
                if (_conversation != null)
                {
                    _conversation.ParticipantAdded -= Conversation_ParticipantAdded;
                    _lyncClient.ConversationManager.ConversationRemoved -= ConversationManager_ConversationRemoved;

                    // End is skipped for a conversation that has already terminated.
                    if (_conversation.State != ConversationState.Terminated)
                    {
                        Logger.Instance.Log(string.Format("Ending the conversation[{0}] with state[{1}]", _conversation.Properties[ConversationProperty.Id], _conversation.State));

                        _conversation.End();
                    }

                    // Participant calls made after this point will fail on a null conversation,
                    // and SendMessage refuses them as terminated.
                    _conversation = null;
                }
            }
        }

        /// <summary>
        /// Event called when a new message is received.
        /// </summary>
        public event OnMessageReceived MessageReceived
        {
            // The lock-free add builds a new combined delegate and publishes it only if no other
            // thread changed the field in the meantime, and retries otherwise.
            add            
            {
                while (true)
                {
                    OnMessageReceived tempHandle = _messageReceived;
                    OnMessageReceived newHandle = (OnMessageReceived)Delegate.Combine(tempHandle, value);
                    if (System.Threading.Interlocked.CompareExchange<OnMessageReceived>
                        (ref _messageReceived, newHandle, tempHandle) == tempHandle)
                    {
                        break;
                    }
                }
            }
            // Remove uses the same compare-and-swap retry loop as add.
            remove 
            {
                while (true)
                {
                    OnMessageReceived tempHandle = _messageReceived;
                    OnMessageReceived newHandle = (OnMessageReceived)Delegate.Remove(tempHandle, value);
                    if (System.Threading.Interlocked.CompareExchange<OnMessageReceived>
                        (ref _messageReceived, newHandle, tempHandle) == tempHandle)
                    {
                        break;
                    }
                }    
            }
        }

        /// <summary>
        /// Event to be called when a new participant is added.
        /// </summary>
        public event OnParticipantAdded ParticipantAdded
        {
            add
            {
                while (true)
                {
                    OnParticipantAdded tempHandle = _participantAdded;
                    OnParticipantAdded newHandle = (OnParticipantAdded)Delegate.Combine(tempHandle, value);
                    if (System.Threading.Interlocked.CompareExchange<OnParticipantAdded>
                        (ref _participantAdded, newHandle, tempHandle) == tempHandle)
                    {
                        break;
                    }
                }
            }
            remove
            {
                while (true)
                {
                    OnParticipantAdded tempHandle = _participantAdded;
                    OnParticipantAdded newHandle = (OnParticipantAdded)Delegate.Remove(tempHandle, value);
                    if (System.Threading.Interlocked.CompareExchange<OnParticipantAdded>
                        (ref _participantAdded, newHandle, tempHandle) == tempHandle)
                    {
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Initializes the conversation with the throwing back the error instead sending it through event
        /// </summary>
        /// <param name="conversation">The conversation object.</param>
        /// <param name="lyncClient">The Lync client object.</param>
        public void Initialize(Conversation conversation, LyncClient lyncClient)
        {
            Logger.Instance.Log("SyncConversation::Initialize");
            RemoteInkProxyHelpers.CheckArgumentNull(conversation);
            RemoteInkProxyHelpers.CheckArgumentNull(lyncClient);
            
            _conversation = conversation;
            _lyncClient = lyncClient;
            // Removed again in Dispose.
            _lyncClient.ConversationManager.ConversationRemoved += new EventHandler<ConversationManagerEventArgs>(ConversationManager_ConversationRemoved);

            // Only participants already in the conversation are wired here, and later arrivals are
            // handled in Conversation_ParticipantAdded. Your own messages are not raised as
            // received.
            foreach (Participant participant in conversation.Participants)
            {
                if (!participant.IsSelf)
                {
                    if (participant.Modalities[ModalityTypes.InstantMessage] != null)
                    {
                        InstantMessageModality imModality = (InstantMessageModality)participant.Modalities[ModalityTypes.InstantMessage];
                        imModality.InstantMessageReceived += new EventHandler<MessageSentEventArgs>(InstantMessageModality_MessageReceived);
                    }
                }
            }

            _conversation.ParticipantAdded += Conversation_ParticipantAdded;

            // The state wait runs only when the conversation has a non-empty subject.
            if (_conversation.Properties.ContainsKey(ConversationProperty.Subject) &&
                _conversation.Properties[ConversationProperty.Subject] != null &&
                !string.IsNullOrEmpty(_conversation.Properties[ConversationProperty.Subject].ToString()))
            {
                // For certain conversations, OCS will return before the conversation is fully active
                Logger.Instance.Log("Waiting for conversation state to change to active");
                try
                {
                    // Blocks up to 20 seconds, and a timeout or termination is rethrown as
                    // ConversationStateException carrying the current state.
                    new ConversationStateRequest(_conversation, ConversationState.Active, TimeSpan.FromSeconds(20)).Run();
                    Logger.Instance.Log("Conversation state has changed to active");
                }
                catch (Exception ex)
                {
                    throw new ConversationStateException(_conversation.State, ex);
                }
            }
            Logger.Instance.Log("End SyncConversation::Initialize");
        }

        /// <summary>
        /// Adds participant to the current conversation.
        /// </summary>
        /// <param name="participantUri">Address of the participant.</param>
        public void AddParticipant(string participantUri)
        {
            Logger.Instance.Log("SyncConversation::AddParticipant");
            Contact participant = _lyncClient.ContactManager.GetContactByUri(participantUri);
            new ParticipantRequest(_conversation, participant, TimeSpan.FromSeconds(20)).Run();
        }

        /// <summary>
        /// Sends a message to the current conversation.
        /// </summary>
        /// <param name="message">The message to be sent.</param>
        public void SendMessage(string message)
        {
            // Sending is refused early for a conversation that is invalid or terminated. The field
            // is read once, since Dispose on another thread may null it; that counts as terminated.
            Conversation conversation = _conversation;
            ConversationState conversationState = (conversation != null) ? conversation.State : ConversationState.Terminated;
            if (conversationState == ConversationState.Invalid ||
                conversationState == ConversationState.Terminated)
            {
                throw new ConversationStateException(conversationState, null);
            }

            IDictionary<InstantMessageContentType, string> textMessage = new Dictionary<InstantMessageContentType, string>();
            
            try
            {
                // The text is encoded before sending, and receivers decode it in
                // InstantMessageModality_MessageReceived.
                textMessage.Add(InstantMessageContentType.PlainText, Obfuscator.Obfuscate(message));
            }
            catch (ObfuscationException ex)
            {
                // Silently catch this and log the exception
                Logger.Instance.Log(ex, MessageSeverity.Error);
                // An encoding failure drops the message, and the caller is not told.
                return;
            }

            InstantMessageModality imModality = (InstantMessageModality)conversation.Modalities[ModalityTypes.InstantMessage];

            if (imModality.CanInvoke(ModalityAction.SendInstantMessage))
            {
                AsyncAction sendMessageAction = (callback, state) => imModality.BeginSendMessage(textMessage, callback, state);
                Action<IAsyncResult> sendMessageCallback = (ar) =>
                {
                    // EndSendMessage is called only for a completed result, and any exception it
                    // throws reaches the caller of SendMessage through SyncAsyncRequest.
                    if (ar.IsCompleted)
                    {
                        imModality.EndSendMessage(ar);
                    }
                };

                // Blocks for up to 30 seconds waiting for the send to complete.
                new SyncAsyncRequest(sendMessageAction, sendMessageCallback, TimeSpan.FromSeconds(30)).Run();
            }
            else
            {
                throw new SendIMNotInvokableException();
            }
        }

        /// <summary>
        /// Event handler for Conversation ConversationRemoved event.
        /// </summary>
        private void ConversationManager_ConversationRemoved(object sender, ConversationManagerEventArgs e)
        {
            // Only the wrapped conversation triggers disposal, and removal of other conversations
            // is ignored.
            if (e.Conversation.Equals(_conversation))
            {
                Logger.Instance.Log("Conversation removed");
                Dispose();
            }
        }

        /// <summary>
        /// Event handler for Conversation ParticipantAdded event.
        /// </summary>
        private void Conversation_ParticipantAdded(object source, ParticipantCollectionChangedEventArgs data)
        {
            if (!data.Participant.IsSelf)
            {
                Conversation conversation = (Conversation)source;

                if (conversation.Modalities.ContainsKey(ModalityTypes.InstantMessage))
                {
                    // A participant with no modalities is logged and skipped, and ParticipantAdded
                    // is not raised for it.
                    if (data.Participant.Modalities == null)
                    {
                        Logger.Instance.Log(string.Format("Participant {0} is added to conversation {1} without any modailities",
                            data.Participant.Contact.Uri, _conversation.Properties[ConversationProperty.Id]), MessageSeverity.Informational);
                    }
                    else
                    {
                        InstantMessageModality imModality = (InstantMessageModality)data.Participant.Modalities[ModalityTypes.InstantMessage];
                        imModality.InstantMessageReceived += new EventHandler<MessageSentEventArgs>(InstantMessageModality_MessageReceived);

                        // The delegate is copied to a local first, so a concurrent remove cannot
                        // null it between the check and the call.
                        OnParticipantAdded temp = _participantAdded;
                        if (temp != null)
                        {
                            temp(data.Participant.Contact.Uri);
                        }
                    }
                }
            }
        }

        private void InstantMessageModality_MessageReceived(object source, MessageSentEventArgs data)
        {
            string participantUri = ((InstantMessageModality)source).Participant.Contact.Uri;

            OnMessageReceived temp = _messageReceived;
            if (temp != null)
            {
                try
                {
                    // A decoding failure is logged, and the message is dropped without notifying
                    // subscribers.
                    temp(participantUri, Obfuscator.Deobfuscate(data.Text));
                }
                catch (DeobfuscationException ex)
                {
                // Silently catch this and log the exception
                    Logger.Instance.Log(ex, MessageSeverity.Error);
                }
            }
        }
    }
}
