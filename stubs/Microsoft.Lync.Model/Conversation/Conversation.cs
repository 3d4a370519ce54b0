// Stand-in for the chat client SDK (Microsoft.Lync.Model.Conversation): one client's view of a
// conversation held by the stand-in server (a Session). Its Participants hold the user (IsSelf)
// and one participant per other member; IMs sent on its own IM modality reach the other members,
// and IMs from a member arrive on that member's participant's IM modality.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Microsoft.Lync.Model.StandIn;

namespace Microsoft.Lync.Model.Conversation
{
    public partial class Conversation : ISessionMember
    {
        private static int _lastId;

        private readonly LyncClient _client;
        private readonly List<Participant> _participants = new List<Participant>();
        private ConversationState _state;

        /// <summary>
        /// Called under the server lock, before the conversation joins its session.
        /// </summary>
        internal Conversation(LyncClient client, Session session, ConversationState state)
        {
            _client = client;
            _state = state;
            Session = session;

            Properties = new Dictionary<ConversationProperty, object>();
            Properties[ConversationProperty.Id] = "conversation-" + System.Threading.Interlocked.Increment(ref _lastId);
            Properties[ConversationProperty.ConversationID] = session.Id;
            if (session.ConferenceUri != null)
            {
                Properties[ConversationProperty.ConferencingUri] = session.ConferenceUri;
            }

            SelfParticipant = new Participant(this, client.Server.GetContact(client.SignedInUri), true, null);
            _participants.Add(SelfParticipant);
            foreach (ISessionMember member in session.Members)
            {
                _participants.Add(new Participant(this, member.Contact, false, member));
            }

            Modalities = new Dictionary<ModalityTypes, Modality>();
            Modalities[ModalityTypes.InstantMessage] = SelfParticipant.Modalities[ModalityTypes.InstantMessage];
            OnCreated();

            client.ConversationManager.Add(this);
        }

        partial void OnCreated();

        public event EventHandler<ConversationStateChangedEventArgs> StateChanged;

        public event EventHandler<ParticipantCollectionChangedEventArgs> ParticipantAdded;

        internal Session Session { get; private set; }

        internal LyncClient Client { get { return _client; } }

        public IDictionary<ConversationProperty, object> Properties { get; private set; }

        public IDictionary<ModalityTypes, Modality> Modalities { get; private set; }

        public Participant SelfParticipant { get; private set; }

        public ConversationState State
        {
            get
            {
                lock (_client.Server.Sync)
                {
                    return _state;
                }
            }
        }

        public ReadOnlyCollection<Participant> Participants
        {
            get
            {
                lock (_client.Server.Sync)
                {
                    return new List<Participant>(_participants).AsReadOnly();
                }
            }
        }

        Contact ISessionMember.Contact { get { return SelfParticipant.Contact; } }

        /// <summary>
        /// Invites the contact: each client signed in as that contact gets the conversation, and a
        /// server application at that address joins it. Nobody there, nobody joins.
        /// </summary>
        public void AddParticipant(Contact contact)
        {
            lock (_client.Server.Sync)
            {
                if (_state == ConversationState.Terminated)
                {
                    throw new LyncClientException("The conversation has ended.");
                }
                _client.Server.Invite(Session, contact);
            }
        }

        /// <summary>
        /// Leaves the conversation; may be called any number of times from any thread.
        /// </summary>
        public void End()
        {
            lock (_client.Server.Sync)
            {
                if (_state == ConversationState.Terminated)
                {
                    return;
                }

                SetState(ConversationState.Terminated);
                Session.Leave(this);
                _client.ConversationManager.Remove(this);
            }
        }

        void ISessionMember.MemberJoined(ISessionMember member)
        {
            var participant = new Participant(this, member.Contact, false, member);
            _participants.Add(participant);
            _client.Queue.Post(() =>
            {
                var handler = ParticipantAdded;
                if (handler != null)
                {
                    handler(this, new ParticipantCollectionChangedEventArgs(participant));
                }
            });

            if (_state == ConversationState.Inactive)
            {
                SetState(ConversationState.Active);
            }
        }

        void ISessionMember.MessageArrived(Session session, ISessionMember sender, string text)
        {
            foreach (Participant participant in _participants)
            {
                if (participant.Member == sender)
                {
                    var modality = (InstantMessageModality)participant.Modalities[ModalityTypes.InstantMessage];
                    _client.Queue.Post(() => modality.RaiseReceived(text));
                }
            }
        }

        /// <summary>
        /// Called under the server lock.
        /// </summary>
        private void SetState(ConversationState newState)
        {
            _state = newState;
            _client.Queue.Post(() =>
            {
                var handler = StateChanged;
                if (handler != null)
                {
                    handler(this, new ConversationStateChangedEventArgs(newState));
                }
            });
        }
    }
}
