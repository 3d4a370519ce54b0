// Stand-in for the chat client SDK (Microsoft.Lync.Model): the client. It talks to the in-process
// stand-in server (StandIn/ChatServer.cs). Begin calls move the client into the transitional state at
// once and complete through their callback on the client's event queue; the completion raises
// StateChanged from the transitional state to the end state. A sign-out caused by the server
// (ChatServer.SignOut) raises each step: SignedIn to SigningOut, then SigningOut to SignedOut.
using System;
using Microsoft.Lync.Model.Conversation;
using Microsoft.Lync.Model.StandIn;

namespace Microsoft.Lync.Model
{
    public partial class LyncClient
    {
        private static readonly object _sideBySideLock = new object();
        private static LyncClient _sideBySide;

        private readonly ChatServer _server;
        private ClientState _state = ClientState.Uninitialized;
        private bool _shutDown;
        private AsyncOperation _pendingSignIn;

        internal LyncClient(ChatServer server)
        {
            _server = server;
            Queue = new EventQueue();
            ConversationManager = new ConversationManager(this);
            ContactManager = new ContactManager(server);
        }

        public event EventHandler<ClientStateChangedEventArgs> StateChanged;

        public event EventHandler<CredentialRequestedEventArgs> CredentialRequested;

        internal ChatServer Server { get { return _server; } }

        internal EventQueue Queue { get; private set; }

        /// <summary>
        /// The address the client is signed in with, or null.
        /// </summary>
        internal string SignedInUri { get; private set; }

        public ClientState State
        {
            get
            {
                lock (_server.Sync)
                {
                    return _state;
                }
            }
        }

        public ConversationManager ConversationManager { get; private set; }

        public ContactManager ContactManager { get; private set; }

        /// <summary>
        /// true: the side-by-side client, which the caller initializes and signs in itself; a new one
        /// is started when there is none or the last one was shut down. false: the user's running
        /// client, which the stand-in never has, so ClientNotFoundException.
        /// </summary>
        public static LyncClient GetClient(bool sideBySide)
        {
            if (!sideBySide)
            {
                throw new ClientNotFoundException("No chat client is running.");
            }

            lock (_sideBySideLock)
            {
                if (_sideBySide == null || _sideBySide.IsShutDown)
                {
                    _sideBySide = ChatServer.Current.CreateClient();
                }
                return _sideBySide;
            }
        }

        internal bool IsShutDown
        {
            get
            {
                lock (_server.Sync)
                {
                    return _shutDown;
                }
            }
        }

        public IAsyncResult BeginInitialize(AsyncCallback communicatorClientCallback, object state)
        {
            var operation = new AsyncOperation(Queue, communicatorClientCallback, state);
            lock (_server.Sync)
            {
                CheckNotShutDown();
                if (_state != ClientState.Uninitialized)
                {
                    operation.Complete(new AlreadyInitializedException("The client is initialized already."));
                    return operation;
                }
                ChangeState(ClientState.SignedOut);
            }
            operation.Complete(null);
            return operation;
        }

        public void EndInitialize(IAsyncResult asyncResult)
        {
            AsyncOperation.End(asyncResult);
        }

        /// <summary>
        /// The server decides: either the client is signed in as userUri, or CredentialRequested is
        /// raised and the sign-in waits until SignOut cancels it.
        /// </summary>
        public IAsyncResult BeginSignIn(string userUri, string domainAndUsername, string password, AsyncCallback communicatorClientCallback, object state)
        {
            var operation = new AsyncOperation(Queue, communicatorClientCallback, state);
            lock (_server.Sync)
            {
                CheckNotShutDown();
                if (_state != ClientState.SignedOut || string.IsNullOrWhiteSpace(userUri))
                {
                    operation.Complete(new LyncClientException("Cannot sign in as '" + userUri + "' while " + _state + "."));
                    return operation;
                }

                _state = ClientState.SigningIn;
                if (!_server.SignIn(this, userUri))
                {
                    _pendingSignIn = operation;
                    Queue.Post(() =>
                    {
                        var handler = CredentialRequested;
                        if (handler != null)
                        {
                            handler(this, new CredentialRequestedEventArgs());
                        }
                    });
                    return operation;
                }

                SignedInUri = userUri;
                ChangeState(ClientState.SignedIn);
            }
            operation.Complete(null);
            return operation;
        }

        public void EndSignIn(IAsyncResult asyncResult)
        {
            AsyncOperation.End(asyncResult);
        }

        public IAsyncResult BeginSignOut(AsyncCallback communicatorClientCallback, object state)
        {
            var operation = new AsyncOperation(Queue, communicatorClientCallback, state);
            lock (_server.Sync)
            {
                CheckNotShutDown();
                if (_state != ClientState.SignedIn && _state != ClientState.SigningIn)
                {
                    operation.Complete(new LyncClientException("Cannot sign out while " + _state + "."));
                    return operation;
                }

                _state = ClientState.SigningOut;
                LeaveServer();
                ChangeState(ClientState.SignedOut);
            }
            operation.Complete(null);
            return operation;
        }

        public void EndSignOut(IAsyncResult asyncResult)
        {
            AsyncOperation.End(asyncResult);
        }

        /// <summary>
        /// Signs out if needed and ends the client; later calls get ClientNotFoundException.
        /// </summary>
        public IAsyncResult BeginShutdown(AsyncCallback communicatorClientCallback, object state)
        {
            var operation = new AsyncOperation(Queue, communicatorClientCallback, state);
            lock (_server.Sync)
            {
                CheckNotShutDown();
                LeaveServer();
                _shutDown = true;
                ChangeState(ClientState.Uninitialized);
            }
            operation.Complete(null);
            return operation;
        }

        public void EndShutdown(IAsyncResult asyncResult)
        {
            AsyncOperation.End(asyncResult);
        }

        /// <summary>
        /// A sign-out the server imposes. Called under the server lock.
        /// </summary>
        internal void SignOutByServer()
        {
            if (_state == ClientState.SignedIn)
            {
                ChangeState(ClientState.SigningOut);
                LeaveServer();
                ChangeState(ClientState.SignedOut);
            }
        }

        /// <summary>
        /// Throws unless signed in. Called under the server lock.
        /// </summary>
        internal void CheckSignedIn()
        {
            CheckNotShutDown();
            if (_state != ClientState.SignedIn)
            {
                throw new LyncClientException("The client is not signed in.");
            }
        }

        private void CheckNotShutDown()
        {
            if (_shutDown)
            {
                throw new ClientNotFoundException("The client has been shut down.");
            }
        }

        /// <summary>
        /// Ends every conversation, cancels a sign-in waiting for credentials and leaves the
        /// server. Called under the server lock.
        /// </summary>
        private void LeaveServer()
        {
            foreach (Conversation.Conversation conversation in ConversationManager.Conversations)
            {
                conversation.End();
            }

            if (_pendingSignIn != null)
            {
                _pendingSignIn.Complete(new LyncClientException("The sign-in was cancelled."));
                _pendingSignIn = null;
            }

            _server.SignedOut(this);
            SignedInUri = null;
        }

        private void ChangeState(ClientState newState)
        {
            ClientState oldState = _state;
            _state = newState;
            Queue.Post(() =>
            {
                var handler = StateChanged;
                if (handler != null)
                {
                    handler(this, new ClientStateChangedEventArgs(oldState, newState));
                }
            });
        }
    }
}
