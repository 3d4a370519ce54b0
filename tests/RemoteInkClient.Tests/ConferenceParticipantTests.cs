/*
 * Drives ConferenceParticipant and ConferenceHost through FakeCommunication, a server link that
 * returns scripted results and records every send. The test subclasses hand it back from
 * GetServerCommunication, so no server is contacted. A failed send re-initializes and
 * resubscribes, then retries once. A second failure calls ServerCommunicationFailed, which is
 * fatal only on a closed connection, and the message box is shown just once. Pending termination
 * stops all sending. The host test reads the bounds it published on subscription and follows
 * viewer annotations through to their acknowledgements.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using LorlaVan.Client.InteropSBSDK;
using LorlaVan.Client.RemoteInkClient;
using LorlaVan.Shared.ClientMessaging;
using LorlaVan.Shared.Messaging;
using Smart.ConnectorForLync.Shared;
using Xunit;

namespace RemoteInkClient.Tests
{
    /// <summary>A server link whose answers the test sets; it records what it is asked.</summary>
    internal class FakeCommunication : IServerCommunication
    {
        /// <summary>
        /// Results for successive sends, used in order. Once the queue is empty, every send
        /// succeeds.
        /// </summary>
        public readonly Queue<bool> SendResults = new Queue<bool>();
        /// <summary>
        /// Every send attempt, successful or not, with its recipient (null for the overload without
        /// one) and its message.
        /// </summary>
        public readonly List<Tuple<string, IRemoteMessage>> Sent = new List<Tuple<string, IRemoteMessage>>();
        public bool InitializeResult = true;
        public bool SubscribeResult = true;
        public bool ConnectionOpened = true;
        /// <summary>
        /// Counts InitializeInkEndPoint calls. The first TryInitialize makes one, so a
        /// resubscription shows as 2.
        /// </summary>
        public int Initializations;
        /// <summary>
        /// Keeps the properties passed to TrySubscribeHost, so the host test can read what was
        /// published.
        /// </summary>
        public HostProperties SubscribedHostProperties;

        public event OnMessageReceivedHandler OnMessageReceived;

        public bool TerminationPending { get; set; }

        /// <summary>
        /// Raises OnMessageReceived as if the server had delivered message from source. Invoking
        /// the event with no handler attached throws, so the participant must be initialized first.
        /// </summary>
        public void Receive(string source, IRemoteMessage message)
        {
            OnMessageReceived(source, message);
        }

        public bool InitializeInkEndPoint(string conference, string userId, ClientType clientType, string userPassword)
        {
            Initializations++;
            return InitializeResult;
        }

        public bool IsConnectionOpened()
        {
            return ConnectionOpened;
        }

        public bool TrySubscribeHost(bool inkEnabled, HostProperties hostProperties)
        {
            SubscribedHostProperties = hostProperties;
            return SubscribeResult;
        }

        public bool TrySubscribeView(out string response)
        {
            response = null;
            return SubscribeResult;
        }

        public bool TryUnSubscribe()
        {
            return true;
        }

        public bool TrySendMessage(IRemoteMessage remoteMessage, MessageType messageType, out MessageFaultCode faultCode)
        {
            return TrySendMessage(null, remoteMessage, messageType, out faultCode);
        }

        public bool TrySendMessage(string recipient, IRemoteMessage remoteMessage, MessageType messageType, out MessageFaultCode faultCode)
        {
            Sent.Add(Tuple.Create(recipient, remoteMessage));
            // An empty queue means success, so tests enqueue only the failures they want. A
            // failure is reported as SendMessageNotReady.
            bool result = SendResults.Count == 0 || SendResults.Dequeue();
            faultCode = result ? MessageFaultCode.SendMessageSuccess : MessageFaultCode.SendMessageNotReady;
            return result;
        }

        public void Dispose()
        {
        }
    }

    public class ConferenceParticipantTests
    {
        /// <summary>
        /// Exposes the protected send path and records failure reports and message boxes instead of
        /// acting on them. It always subscribes through TrySubscribeHost with ink enabled and no
        /// properties.
        /// </summary>
        private class TestParticipant : ConferenceParticipant
        {
            public readonly FakeCommunication Communication = new FakeCommunication();
            public readonly List<bool> Failures = new List<bool>();
            public int MessageBoxes;

            /// <summary>
            /// Calls TryInitializeServerCommunication directly. The null finder factory is never
            /// used, because GetServerCommunication ignores it and returns the fake.
            /// </summary>
            public override bool TryInitialize(string conferenceID, string userID, ClientType clientType, IServerFinderFactory serverFinderFactory)
            {
                return TryInitializeServerCommunication(conferenceID, userID, clientType, serverFinderFactory);
            }

            public bool Send()
            {
                // Each call sends a footer with a new guid as an Annotation message. Only whether
                // the send succeeds matters to the retry logic.
                return TrySendMessage(new AnnotationFooter { AnnotationGuid = Guid.NewGuid() }, MessageType.Annotation);
            }

            protected override bool TrySubscribe(IServerCommunication serverCommunication)
            {
                return serverCommunication.TrySubscribeHost(true, null);
            }

            protected override void OnServerMessage(string sourceID, IRemoteMessage remoteMessage)
            {
            }

            /// <summary>
            /// Records whether each reported failure was fatal, in order.
            /// </summary>
            protected override void ServerCommunicationFailed(bool isFatal)
            {
                Failures.Add(isFatal);
            }

            protected override IServerCommunication GetServerCommunication(string conferenceID, IServerFinderFactory serverFinderFactory)
            {
                return Communication;
            }

            protected override void IssueMessageBox(string messageBoxText, string caption)
            {
                MessageBoxes++;
            }
        }

        /// <summary>
        /// A real ConferenceHost whose only change is that its server link is the fake, so
        /// subscription, message handling and injection run unchanged.
        /// </summary>
        private class TestHost : ConferenceHost
        {
            public readonly FakeCommunication Communication = new FakeCommunication();

            public TestHost(Rectangle sharingBounds) : base(sharingBounds)
            {
            }

            protected override IServerCommunication GetServerCommunication(string conferenceID, IServerFinderFactory serverFinderFactory)
            {
                return Communication;
            }
        }

        /// <summary>
        /// Initialization must succeed with the default fake, and it counts as the first endpoint
        /// initialization.
        /// </summary>
        private static TestParticipant InitializedParticipant()
        {
            var participant = new TestParticipant();
            Assert.True(participant.TryInitialize("conference", "sip:user@localhost", ClientType.SRS, null));
            return participant;
        }

        /// <summary>
        /// One scripted failure: the first send fails, the participant re-initializes (2
        /// initializations) and sends again. The second attempt succeeds, so nothing is reported
        /// and no box is shown.
        /// </summary>
        [Fact]
        public void FailedSendIsRetriedOnceAfterResubscribing()
        {
            var participant = InitializedParticipant();
            participant.Communication.SendResults.Enqueue(false);

            Assert.True(participant.Send());
            Assert.Equal(2, participant.Communication.Sent.Count);
            Assert.Equal(2, participant.Communication.Initializations);
            Assert.Empty(participant.Failures);
            Assert.Equal(0, participant.MessageBoxes);
        }

        /// <summary>
        /// Four failures cover both Send calls. Each call sends, fails, resubscribes and retries
        /// once, so there are 4 attempts. ConnectionOpened stays true, so both failures are
        /// reported as non-fatal, yet the message box appears only the first time.
        /// </summary>
        [Fact]
        public void SecondFailureIsReportedNonFatalWhileTheConnectionIsOpenAndTheBoxShownOnce()
        {
            var participant = InitializedParticipant();
            for (int i = 0; i < 4; i++)
            {
                participant.Communication.SendResults.Enqueue(false);
            }

            Assert.False(participant.Send());
            Assert.False(participant.Send());

            Assert.Equal(4, participant.Communication.Sent.Count);
            Assert.Equal(new[] { false, false }, participant.Failures);
            Assert.Equal(1, participant.MessageBoxes);
        }

        /// <summary>
        /// Re-initialization fails, so the retry is skipped and there is a single attempt. With the
        /// connection closed, the one reported failure is fatal.
        /// </summary>
        [Fact]
        public void FailedResubscribeSkipsTheRetryAndIsFatalOnAClosedConnection()
        {
            var participant = InitializedParticipant();
            participant.Communication.SendResults.Enqueue(false);
            participant.Communication.InitializeResult = false;
            participant.Communication.ConnectionOpened = false;

            Assert.False(participant.Send());
            Assert.Single(participant.Communication.Sent);
            Assert.Equal(new[] { true }, participant.Failures);
        }

        /// <summary>
        /// SetTerminationPending blocks sending entirely: no attempt reaches the fake and no
        /// failure is reported.
        /// </summary>
        [Fact]
        public void NothingIsSentOnceTerminationIsPending()
        {
            var participant = InitializedParticipant();
            participant.SetTerminationPending();

            Assert.False(participant.Send());
            Assert.Empty(participant.Communication.Sent);
            Assert.Empty(participant.Failures);
        }

        [Fact]
        public void HostPublishesItsBoundsAndAcknowledgesEachViewersCompleteAnnotation()
        {
            // The host publishes its sharing bounds under ScreenBounds as a serialized message,
            // and under HostRegions as one ink-aware region covering the same rectangle.
            var bounds = new Rectangle(100, 50, 800, 600);
            var host = new TestHost(bounds);
            Assert.True(host.TryInitialize("conference", "sip:host@localhost", ClientType.SRS, null));

            IRemoteMessage screenBounds;
            IRemoteMessage regions;
            HostProperties properties = host.Communication.SubscribedHostProperties;
            Assert.True(MessageSerializer.DeserializeXMLString(out screenBounds, properties["ScreenBounds"]));
            Assert.True(MessageSerializer.DeserializeXMLString(out regions, properties["HostRegions"]));
            Assert.Equal(bounds, ((ScreenBounds)screenBounds).Bounds);
            HostRegion region = Assert.Single(((HostRegions)regions).RegionList);
            Assert.True(region.IsInkAware);
            Assert.Equal(new[] { bounds }, region.RectangleList);

            // One stroke starts outside the share and is refused, one inside and is injected (the
            // screens are read, so this needs a display); both are acknowledged with their result.
            Guid refused = Guid.NewGuid();
            Guid drawn = Guid.NewGuid();
            int injected = SBSDKFacade.Instance.Injected.Length;
            // This segment comes from another sender before any header, and it must not join the
            // viewer's annotation.
            host.Communication.Receive("sip:other@localhost", new AnnotationSegment { AnnotationGuid = refused, X = 10, Y = 10 });
            host.Communication.Receive("sip:viewer@localhost", new AnnotationHeader { AnnotationGuid = refused, AnnotType = AnnotationType.Pen, StrokeWidth = 2 });
            host.Communication.Receive("sip:viewer@localhost", new AnnotationSegment { AnnotationGuid = refused, X = 10, Y = 10 });
            host.Communication.Receive("sip:other@localhost", new AnnotationFooter { AnnotationGuid = refused });
            // The other sender's footer did not complete the viewer's annotation, so no
            // acknowledgement has gone out yet.
            Assert.Empty(host.Communication.Sent);
            // Only the viewer's own footer completes the annotation. Its start, 10,10, lies
            // outside the share at 100,50.
            host.Communication.Receive("sip:viewer@localhost", new AnnotationFooter { AnnotationGuid = refused });
            host.Communication.Receive("sip:viewer@localhost", new AnnotationHeader { AnnotationGuid = drawn, AnnotType = AnnotationType.Pen, StrokeWidth = 2 });
            host.Communication.Receive("sip:viewer@localhost", new AnnotationSegment { AnnotationGuid = drawn, X = 300, Y = 300 });
            // 300,300 lies inside the share.
            host.Communication.Receive("sip:viewer@localhost", new AnnotationFooter { AnnotationGuid = drawn });

            // Acknowledgements go only to the annotation's own sender, in the order the
            // annotations completed. Only the drawn stroke added to the facade.
            Assert.Equal(2, host.Communication.Sent.Count);
            Assert.All(host.Communication.Sent, sent => Assert.Equal("sip:viewer@localhost", sent.Item1));
            var acknowledgements = host.Communication.Sent.Select(sent => Assert.IsType<AnnotationAcknowledgement>(sent.Item2)).ToArray();
            Assert.Equal(new[] { refused, drawn }, acknowledgements.Select(a => a.AnnotationGuid));
            Assert.Equal(
                new[] { AnnotationAcknowledgement.Acknowledgement_Code.NACK, AnnotationAcknowledgement.Acknowledgement_Code.ACK },
                acknowledgements.Select(a => a.AckCode).ToArray());
            Assert.Equal(injected + 1, SBSDKFacade.Instance.Injected.Length);
        }
    }
}
