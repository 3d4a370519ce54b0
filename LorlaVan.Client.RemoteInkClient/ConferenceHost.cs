/*
 * Acts as the sharing side of an ink conference. It publishes the shared screen rectangle and one
 * ink-aware region covering it when subscribing, then rebuilds viewers' annotations from a header,
 * any number of segments and a footer. Parts are grouped per sender and annotation Guid in a
 * lock-guarded dictionary. Once an annotation closes, it is injected into the shared area, and the
 * sender gets an ACK or NACK with that Guid. Messages other than annotations are ignored, and a
 * lost connection is only logged.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

using Smart.ConnectorForLync.Shared;
using LorlaVan.Shared.ClientMessaging;
using LorlaVan.Shared.Logging;
using LorlaVan.Shared.Messaging;

namespace LorlaVan.Client.RemoteInkClient
{
    /// <summary>
    /// The sharing side of a remote ink conference: publishes the shared area and injects the
    /// annotations that viewers draw on it.
    /// </summary>
    internal class ConferenceHost : ConferenceParticipant
    {
        /// <summary>
        /// Screen rectangle that is shared; it is sent to viewers as ScreenBounds and given to
        /// every injection.
        /// </summary>
        private readonly Rectangle sharingBounds;

        /// <summary>
        /// Ink is allowed on the whole shared area, so it is the one ink-aware region.
        /// </summary>
        private readonly HostRegions hostRegions;

        /// <summary>
        /// Annotations still being received, by sender and annotation Guid.
        /// </summary>
        private readonly Dictionary<Tuple<string, Guid>, CompleteAnnotation> openAnnotations =
            new Dictionary<Tuple<string, Guid>, CompleteAnnotation>();

        /// <summary>
        /// The region list is built once from the bounds, so the regions viewers receive and the
        /// regions used for injection are the same object.
        /// </summary>
        public ConferenceHost(Rectangle sharingBounds)
        {
            this.sharingBounds = sharingBounds;
            this.hostRegions = new HostRegions
            {
                RegionList = new List<HostRegion>
                {
                    new HostRegion { IsInkAware = true, RectangleList = new List<Rectangle> { sharingBounds } }
                }
            };
        }

        /// <summary>
        /// A subscription refused for want of licences throws OutOfLicensesException from here.
        /// </summary>
        public override bool TryInitialize(
            string conferenceID,
            string userID,
            ClientType clientType,
            IServerFinderFactory serverFinderFactory)
        {
            // The host has no overlay to prepare, so it goes straight to server communication,
            // unlike the viewer.
            return this.TryInitializeServerCommunication(conferenceID, userID, clientType, serverFinderFactory);
        }

        protected override bool TrySubscribe(IServerCommunication serverCommunication)
        {
            string screenBounds;
            string regions;
            // The || short-circuits, so if ScreenBounds fails to serialize the regions are not
            // tried; either failure leaves the host unsubscribed.
            if (!MessageSerializer.SerializeToXmlString(new ScreenBounds { Bounds = this.sharingBounds }, out screenBounds)
                || !MessageSerializer.SerializeToXmlString(this.hostRegions, out regions))
            {
                Logger.Instance.Log("Unable to serialize host properties", MessageSeverity.Error);
                return false;
            }

            // A viewer's overlay reads every property as a nested message, whatever its name.
            HostProperties hostProperties = new HostProperties();
            hostProperties.Add("ScreenBounds", screenBounds);
            hostProperties.Add("HostRegions", regions);

            return serverCommunication.TrySubscribeHost(true, hostProperties);
        }

        /// <summary>
        /// Runs for every server message; only AnnotationMessage types are handled, and everything
        /// else returns at once.
        /// </summary>
        protected override void OnServerMessage(string sourceID, IRemoteMessage remoteMessage)
        {
            AnnotationMessage annotationMessage = remoteMessage as AnnotationMessage;
            if (annotationMessage == null)
            {
                return;
            }

            // Two senders may pick the same Guid, so the key pairs it with the sender to keep
            // their parts apart.
            Tuple<string, Guid> key = Tuple.Create(sourceID, annotationMessage.AnnotationGuid);
            CompleteAnnotation annotation;
            lock (this.openAnnotations)
            {
                // A header always opens a fresh annotation; a second header with the same key
                // replaces the open one. If SetHeader refuses it, nothing is stored, so later
                // parts are dropped as headerless.
                if (remoteMessage is AnnotationHeader)
                {
                    annotation = new CompleteAnnotation();
                    if (annotation.SetHeader((AnnotationHeader)remoteMessage))
                    {
                        this.openAnnotations[key] = annotation;
                    }
                    return;
                }

                // A segment or footer with no open annotation under its key is logged and dropped.
                if (!this.openAnnotations.TryGetValue(key, out annotation))
                {
                    Logger.Instance.Log("Dropped an annotation part without a header from " + sourceID, MessageSeverity.Warning);
                    return;
                }

                // Segments are added in the order they arrive.
                if (remoteMessage is AnnotationSegment)
                {
                    annotation.AddSegment((AnnotationSegment)remoteMessage);
                    return;
                }

                // Any other annotation type is passed as a footer; one that is not an
                // AnnotationFooter arrives as null. If SetFooter refuses, the annotation stays
                // open for a later footer.
                if (!annotation.SetFooter(remoteMessage as AnnotationFooter))
                {
                    return;
                }
                // Removal happens inside the lock, but injection below runs outside it, so
                // injecting one annotation does not hold up other senders' parts.
                this.openAnnotations.Remove(key);
            }

            bool injected = annotation.InjectAnnotation(this.hostRegions, this.sharingBounds);
            if (!injected)
            {
                Logger.Instance.Log("Annotation from " + sourceID + " was not injected", MessageSeverity.Warning);
            }

            // Answered whether or not it was injected, so the viewer removes its local copy.
            AnnotationAcknowledgement acknowledgement = new AnnotationAcknowledgement
            {
                AnnotationGuid = annotationMessage.AnnotationGuid,
                AckCode = injected ? AnnotationAcknowledgement.Acknowledgement_Code.ACK : AnnotationAcknowledgement.Acknowledgement_Code.NACK
            };
            // The acknowledgement goes only to the sender of the annotation; a failed send is
            // logged and not retried here.
            if (!this.TrySendMessage(sourceID, acknowledgement, MessageType.Annotation))
            {
                Logger.Instance.Log("Unable to acknowledge an annotation from " + sourceID, MessageSeverity.Error);
            }
        }

        /// <summary>
        /// Only logs; this class makes no attempt to reconnect.
        /// </summary>
        protected override void ServerCommunicationFailed(bool isFatal)
        {
            Logger.Instance.Log("Host lost its communication with the ink server (fatal: " + isFatal + ")", MessageSeverity.Error);
        }
    }
}
