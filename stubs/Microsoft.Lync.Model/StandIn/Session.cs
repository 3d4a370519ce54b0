// Part of the chat client SDK stand-in: a conversation as the stand-in server holds it, with its
// members (client conversations and server applications such as the ink bot). All members are
// called under the server lock.
using System;
using System.Collections.Generic;

namespace Microsoft.Lync.Model.StandIn
{
    internal interface ISessionMember
    {
        Contact Contact { get; }

        void MemberJoined(ISessionMember member);

        void MessageArrived(Session session, ISessionMember sender, string text);
    }

    internal class Session
    {
        private readonly List<ISessionMember> _members = new List<ISessionMember>();
        private readonly ChatServer _server;

        /// <summary>
        /// A conference has its URI; an IM conversation has none.
        /// </summary>
        public Session(ChatServer server, string conferenceUri)
        {
            _server = server;
            ConferenceUri = conferenceUri;
            Id = Guid.NewGuid().ToString();
        }

        public string ConferenceUri { get; private set; }

        /// <summary>
        /// One per session, so every member's conversation gives the same ConversationID.
        /// </summary>
        public string Id { get; private set; }

        public IList<ISessionMember> Members { get { return _members.AsReadOnly(); } }

        public bool HasClient(LyncClient client)
        {
            return _members.Exists(member => member is Conversation.Conversation && ((Conversation.Conversation)member).Client == client);
        }

        public void Join(ISessionMember member)
        {
            if (_members.Contains(member))
            {
                return;
            }

            foreach (ISessionMember present in _members)
            {
                present.MemberJoined(member);
            }
            _members.Add(member);
        }

        public void Leave(ISessionMember member)
        {
            _members.Remove(member);
            if (_members.Count == 0 && ConferenceUri != null)
            {
                _server.ConferenceEnded(this);
            }
        }

        public void Send(ISessionMember sender, string text)
        {
            foreach (ISessionMember member in _members)
            {
                if (member != sender)
                {
                    member.MessageArrived(this, sender, text);
                }
            }
        }
    }
}
