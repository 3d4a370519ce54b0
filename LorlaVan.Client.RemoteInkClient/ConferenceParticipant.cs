/*
 * Base for a conference participant that owns one server communication object, guarded by a single
 * lock, and routes every outgoing message through one send path that can resubscribe and retry
 * once. Setup stores the conference, user, client type and finder factory, then builds the
 * communication via GetServerCommunication, hooks OnServerMessage, initializes the ink endpoint
 * and hands off to the subclass's TrySubscribe. Teardown, which Dispose(true) also runs, flags
 * termination, unhooks the handler, unsubscribes, disposes and clears the field, after which sends
 * return false.
 */
using System;
using System.Runtime.CompilerServices;

using Smart.ConnectorForLync.Shared;
using LorlaVan.Shared;
using LorlaVan.Shared.Logging;
using LorlaVan.Shared.Messaging;

namespace LorlaVan.Client.RemoteInkClient
{
    /// <summary>
    /// Represents a participant of a remote ink conference.
    /// </summary>
    /// <threadsafety static="true" instance="true" />
    internal abstract class ConferenceParticipant : IConferenceParticipant, IDisposable
    {
        /// <summary>
        /// Serializes creation, sending, resubscription and teardown of serverCommunication.
        /// </summary>
        private object accessLock = new object();

        private IServerCommunication serverCommunication;

        private string conferenceID;

        private IServerFinderFactory serverFinderFactory;

        private string originalUserId;

        private ClientType clientType;

        /// <summary>
        /// Keeps the generic connection error box to at most one showing per instance.
        /// </summary>
        private bool serverConnectionErrorDialogShown;

        /// <summary>
        /// Lets both public send overloads share the retry logic; the out fault code feeds
        /// ShouldResubscribeOnFailure.
        /// </summary>
        private delegate bool TrySendMessageDelegate(out MessageFaultCode faultCode);

        public abstract bool TryInitialize(
            string conferenceID,
            string userID,
            ClientType clientType,
            IServerFinderFactory serverFinderFactory);

        protected abstract bool TrySubscribe(IServerCommunication serverCommunication);

        protected abstract void OnServerMessage(
            string sourceID,
            IRemoteMessage remoteMessage);

        protected abstract void ServerCommunicationFailed(bool isFatal);

        public void SetTerminationPending()
        {
            // Reads the field into a local without locking, so the flag can be set even while a
            // send holds the lock, and a concurrent null-out cannot break the check-then-use.
            IServerCommunication communication = this.serverCommunication;
            if (communication != null)
            {
                communication.TerminationPending = true;
            }
        }

        protected bool TryInitializeServerCommunication(
          string conferenceID,
          string userID,
          ClientType clientType,
          IServerFinderFactory serverFinderFactory)
        {
            // Stored before the lock because TryResubscribe reuses these values later.
            this.conferenceID = conferenceID;
            this.originalUserId = userID;
            this.clientType = clientType;
            this.serverFinderFactory = serverFinderFactory;

            lock (this.accessLock)
            {
                // Subscription is only attempted when the endpoint initialized successfully.
                if (this.TryInitializeServerCommunication())
                {
                    if (this.TrySubscribe(this.serverCommunication))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        private bool TryInitializeServerCommunication()
        {
            // A second initialization returns false and leaves the existing communication in
            // place.
            if (this.serverCommunication != null)
            {
                return false;
            }

            // If InitializeInkEndPoint returns false the object stays assigned with its handler
            // attached, so any later attempt also hits the check above and returns false.
            this.serverCommunication = this.GetServerCommunication(this.conferenceID, this.serverFinderFactory);
            this.serverCommunication.OnMessageReceived += this.OnServerMessage;
            return this.serverCommunication.InitializeInkEndPoint(this.conferenceID, this.originalUserId, this.clientType, null);
        }

        protected bool TryUnsubscribe()
        {
            bool isSuccessful = false;
            // The flag is set before taking the lock so sends waiting on the lock bail out instead
            // of using a channel about to be disposed.
            IServerCommunication communication = this.serverCommunication;
            if (communication != null)
            {
                Logger.Instance.Log("Setting IServerCommunication::TerminationPending = true");
                communication.TerminationPending = true;
                lock (this.accessLock)
                {
                    // Rechecked under the lock because another thread may already have torn the
                    // communication down.
                    if (this.serverCommunication != null)
                    {
                        this.serverCommunication.OnMessageReceived -= this.OnServerMessage;
                        isSuccessful = this.serverCommunication.TryUnSubscribe();
                        this.serverCommunication.Dispose();
                        this.serverCommunication = null;
                    }
                }
            }

            // False when there was nothing to tear down or the unsubscribe itself failed.
            return isSuccessful;
        }

        protected bool TrySendMessage(
          string recipient,
          IRemoteMessage remoteMessage,
          MessageType messageType)
        {
            return TrySendMessage(
              delegate(out MessageFaultCode faultCode)
              {
                  // The field is read when the delegate runs, which is inside the lock in the
                  // private TrySendMessage.
                  return this.serverCommunication.TrySendMessage(recipient, remoteMessage, messageType, out faultCode);
              },
              remoteMessage);
        }

        protected virtual bool TrySendMessage(IRemoteMessage remoteMessage, MessageType messageType)
        {
            return TrySendMessage(
              delegate(out MessageFaultCode faultCode)
              {
                  return this.serverCommunication.TrySendMessage(remoteMessage, messageType, out faultCode);
              },
              remoteMessage);
        }

        private bool TrySendMessage(TrySendMessageDelegate sendMessageDelegate, IRemoteMessage remoteMessage)
        {

            lock (this.accessLock)
            {
                // Closed or closing channels fail fast without any resubscribe attempt.
                if (this.serverCommunication == null || this.serverCommunication.TerminationPending)
                {
                    return false;
                }

                MessageFaultCode faultCode;

                bool isSuccessful = sendMessageDelegate(out faultCode);
                // Only one retry: on an eligible failure it resubscribes and resends once; a
                // second failure is reported, not retried.
                if (!isSuccessful && this.ShouldResubscribeOnFailure(remoteMessage, faultCode))
                {
                    if (this.TryResubscribe())
                    {
                        isSuccessful = sendMessageDelegate(out faultCode);
                    }

                    if (!isSuccessful)
                    {
                        // logging is done at several positions before, so no more redundant logging is needed here
                        if (!this.serverConnectionErrorDialogShown)
                        {
                            this.IssueMessageBox(StringConstants.GENERIC_ERROR_MESSAGE, StringConstants.ERROR_MB_TITLE);

                            this.serverConnectionErrorDialogShown = true;
                        }

                        // Fatal means the channel is gone or closed; otherwise the subclass is
                        // told the failure is recoverable.
                        bool fatal = this.serverCommunication == null || !this.serverCommunication.IsConnectionOpened();

                        this.ServerCommunicationFailed(fatal);
                    }
                }

                return isSuccessful;
            }
        }

        protected virtual IServerCommunication GetServerCommunication(
          string conferenceID,
          IServerFinderFactory serverFinderFactory)
        {
            // The default ignores both arguments; subclasses override to supply another
            // communication.
            return new ProxyCommunication();
        }

        public virtual bool ShouldResubscribeOnFailure(
          IRemoteMessage remoteMessage,
          MessageFaultCode faultCode)
        {
            // By default every fault triggers a resubscribe; overrides can exclude particular
            // messages or fault codes.
            return true;
        }

        ~ConferenceParticipant()
        {
            // Passes false so the finalizer does not touch the managed communication object.
            this.Dispose(false);
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            Logger.Instance.Log("Dispose ConferenceParticipant (base)", MessageSeverity.Debug);

            if (disposing)
            {
                this.TryUnsubscribe();
            }
        }


        private bool TryResubscribe()
        {
            // Reuses the existing communication object rather than creating a new one; callers
            // already hold accessLock and have checked the field is not null.
            if (this.serverCommunication.InitializeInkEndPoint(
                  this.conferenceID,
                  this.originalUserId,
                  this.clientType,
                  null) &&
                TrySubscribe(this.serverCommunication))
            {
                Logger.Instance.Log("Resubscribe successful.", MessageSeverity.Debug);
                return true;
            }

            Logger.Instance.Log("Attempt to resubscribe failed.", MessageSeverity.Error);
            return false;
        }

        protected virtual void IssueMessageBox(string messageBoxText, string caption)
        {
            UIHelper.IssueMessageBox(messageBoxText, caption);
        }
    }
}
