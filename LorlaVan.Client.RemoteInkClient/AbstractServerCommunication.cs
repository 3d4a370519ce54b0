using System;
using Smart.ConnectorForLync.Shared;
using LorlaVan.Shared.Logging;
using LorlaVan.Shared.Messaging;

namespace LorlaVan.Client.RemoteInkClient
{
    /// <summary>
    /// Provides the interface for the RemoteInk client to communicate with a SIP server hosting
    /// the wire protocol that the RemoteInk client speaks.
    /// </summary>
    public abstract class AbstractServerCommunication : IServerCommunication, IDisposable
    {
        public abstract bool InitializeInkEndPoint(string conference, string userId, ClientType clientType, string userPassword);
        public abstract bool IsConnectionOpened();
        public abstract bool TrySubscribeHost(bool inkEnabled, HostProperties hostProperties);
        public abstract bool TrySubscribeView(out string response);
        public abstract bool TryUnSubscribe();
        public abstract bool TrySendMessage(IRemoteMessage remoteMessage, MessageType messageType, out MessageFaultCode faultCode);
        public abstract bool TrySendMessage(string recipient, IRemoteMessage remoteMessage, MessageType messageType, out MessageFaultCode faultCode);

        /// <summary>
        /// When the client is interested in messages from the server, add handler to this event.
        /// </summary>
        public event OnMessageReceivedHandler OnMessageReceived;

        /// <summary>
        /// Destructor.
        /// Ensures garbage collection tears this down.
        /// </summary>
        ~AbstractServerCommunication()
        {
            // Runs on the finalizer thread, so it may call into a derived instance whose channel
            // or wait handles are already gone; TryUnSubscribe must tolerate that and return false
            // rather than throw.
            TryUnSubscribe();
        }

        /// <summary>
        /// Notification that the server sent a message we may be interested in.
        /// Actions the event handlers take must be non-blocking. 
        /// EG: Package up the message and enqueue it for processing later.
        /// </summary>
        protected virtual void OnMessage(string source, IRemoteMessage remoteMessage)
        {
            // Copying the delegate first keeps a handler removed on another thread from leaving a
            // null between the check and the call.
            OnMessageReceivedHandler handler = OnMessageReceived;
            if (handler != null)
            {
                // Runs on the caller's thread, so a slow handler stalls whatever delivered the
                // message.
                handler(source, remoteMessage);
            }
        }

        public virtual void Dispose() { }

        /// <summary>
        /// Once set, waits for ready state fail fast (except Unsubscribe) and connect retry loops
        /// stop.
        /// </summary>
        public bool TerminationPending { get; set; }
    }
}
