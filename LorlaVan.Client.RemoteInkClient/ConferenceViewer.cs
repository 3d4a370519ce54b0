using Smart.ConnectorForLync.Shared;
using LorlaVan.Shared.ClientMessaging;
using LorlaVan.Shared.Logging;
using LorlaVan.Shared.Messaging;

namespace LorlaVan.Client.RemoteInkClient
{
    /// <summary>
    /// The watching side of a remote ink conference: an overlay over the shared stage whose
    /// annotations go to the host, and which shows what the host sends back.
    /// </summary>
    internal class ConferenceViewer : ConferenceParticipant
    {
        private readonly IOverlayController overlayController;

        private readonly OverlayManager overlayManager = new OverlayManager();

        public ConferenceViewer(IOverlayController overlayController)
        {
            this.overlayController = overlayController;
            this.overlayManager.OnAnnotation += this.OnAnnotation;
        }

        /// <summary>
        /// The overlay starts before the subscription, so the host's state that the subscription
        /// returns has an overlay to go to.
        /// </summary>
        public override bool TryInitialize(
            string conferenceID,
            string userID,
            ClientType clientType,
            IServerFinderFactory serverFinderFactory)
        {
            if (!this.overlayController.TryInitialize())
            {
                Logger.Instance.Log("Unable to initialize the overlay controller", MessageSeverity.Error);
                return false;
            }

            if (!this.overlayManager.StartOverlayAsync(this.overlayController))
            {
                Logger.Instance.Log("Unable to start the overlay", MessageSeverity.Error);
                return false;
            }

            return this.TryInitializeServerCommunication(conferenceID, userID, clientType, serverFinderFactory);
        }

        protected override bool TrySubscribe(IServerCommunication serverCommunication)
        {
            string response;
            if (!serverCommunication.TrySubscribeView(out response))
            {
                return false;
            }

            // The response is the host's ConferenceState: ink flag, shared bounds and regions.
            IRemoteMessage conferenceState;
            if (MessageSerializer.DeserializeXMLString(out conferenceState, response))
            {
                this.overlayManager.HandleMessage(conferenceState);
            }
            else
            {
                Logger.Instance.Log("Unable to read the conference state returned by subscribe", MessageSeverity.Warning);
            }

            return true;
        }

        protected override void OnServerMessage(string sourceID, IRemoteMessage remoteMessage)
        {
            this.overlayManager.HandleMessage(remoteMessage);
        }

        protected override void ServerCommunicationFailed(bool isFatal)
        {
            this.overlayManager.SetEnabled(false, true, StringConstants.OVERLAY_ERROR);
        }

        private void OnAnnotation(AnnotationMessage annotation)
        {
            this.TrySendMessage(annotation, MessageType.Annotation);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                this.overlayManager.OnAnnotation -= this.OnAnnotation;
                this.overlayManager.StopOverlaySync();
                // Each viewer gets its own controller from the conversation monitor.
                this.overlayController.Dispose();
            }

            base.Dispose(disposing);
        }
    }
}
