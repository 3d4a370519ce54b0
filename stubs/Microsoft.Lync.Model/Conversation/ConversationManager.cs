// Stand-in for the chat client SDK (Microsoft.Lync.Model.Conversation): the conversations of one
// client. ConversationAdded comes on the event queue a little after the creating call has
// returned; a conversation leaves Conversations before ConversationRemoved is raised.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Microsoft.Lync.Model.StandIn;

namespace Microsoft.Lync.Model.Conversation
{
    public partial class ConversationManager
    {
        /// <summary>
        /// How long ConversationAdded waits, so that the creating call has returned first.
        /// </summary>
        private const int AddedEventDelayMilliseconds = 100;

        private readonly LyncClient _client;
        private readonly List<Conversation> _conversations = new List<Conversation>();

        internal ConversationManager(LyncClient client)
        {
            _client = client;
        }

        public event EventHandler<ConversationManagerEventArgs> ConversationAdded;

        public event EventHandler<ConversationManagerEventArgs> ConversationRemoved;

        /// <summary>
        /// A copy, so ending conversations while enumerating it is safe.
        /// </summary>
        public ReadOnlyCollection<Conversation> Conversations
        {
            get
            {
                lock (_client.Server.Sync)
                {
                    return new List<Conversation>(_conversations).AsReadOnly();
                }
            }
        }

        /// <summary>
        /// A new IM conversation with only the user in it; it turns Active when someone joins.
        /// </summary>
        public Conversation AddConversation()
        {
            lock (_client.Server.Sync)
            {
                _client.CheckSignedIn();
                var conversation = new Conversation(_client, new Session(_client.Server, null), ConversationState.Inactive);
                conversation.Session.Join(conversation);
                return conversation;
            }
        }

        /// <summary>
        /// Takes "conf:URI" with optional "?..." options and joins the conference URI on the server.
        /// </summary>
        public Conversation JoinConference(string conferenceUrl)
        {
            if (conferenceUrl == null || !conferenceUrl.StartsWith("conf:", StringComparison.OrdinalIgnoreCase))
            {
                throw new ArgumentException("A conference URL starts with 'conf:'.", "conferenceUrl");
            }

            string conferenceUri = conferenceUrl.Substring("conf:".Length);
            int options = conferenceUri.IndexOf('?');
            if (options >= 0)
            {
                conferenceUri = conferenceUri.Substring(0, options);
            }

            lock (_client.Server.Sync)
            {
                _client.CheckSignedIn();
                Session session = _client.Server.GetConference(conferenceUri);
                var conversation = new Conversation(_client, session, ConversationState.Active);
                session.Join(conversation);
                return conversation;
            }
        }

        /// <summary>
        /// Called under the server lock.
        /// </summary>
        internal void Add(Conversation conversation)
        {
            _conversations.Add(conversation);
            _client.Queue.Post(() => Raise(ConversationAdded, conversation), AddedEventDelayMilliseconds);
        }

        /// <summary>
        /// Called under the server lock.
        /// </summary>
        internal void Remove(Conversation conversation)
        {
            if (_conversations.Remove(conversation))
            {
                _client.Queue.Post(() => Raise(ConversationRemoved, conversation));
            }
        }

        private void Raise(EventHandler<ConversationManagerEventArgs> handler, Conversation conversation)
        {
            if (handler != null)
            {
                handler(this, new ConversationManagerEventArgs(conversation));
            }
        }
    }
}
