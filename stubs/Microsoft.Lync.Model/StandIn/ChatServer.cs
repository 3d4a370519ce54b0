// Part of the chat client SDK stand-in: the chat server all clients of this process sign in to. It
// keeps one Contact per address, the signed-in clients, the conferences and the ink bot (InkBot.cs)
// at InkBotUri. A caller (a test) can sign a user out from the server side (SignOut) and make the
// user's next sign-in ask for credentials (AskForCredentialsAtNextSignIn).
using System;
using System.Collections.Generic;
using Microsoft.Lync.Model.Conversation;

namespace Microsoft.Lync.Model.StandIn
{
    public sealed class ChatServer
    {
        /// <summary>
        /// The ink bot's address: pass it to the proxy as inkServerSIPAddress.
        /// </summary>
        public const string InkBotUri = "sip:inkbot@localhost";

        private static readonly ChatServer _current = new ChatServer();

        private readonly Dictionary<string, Contact> _contacts = new Dictionary<string, Contact>(StringComparer.OrdinalIgnoreCase);
        private readonly List<LyncClient> _signedIn = new List<LyncClient>();
        private readonly HashSet<string> _askForCredentials = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, Session> _conferences = new Dictionary<string, Session>(StringComparer.OrdinalIgnoreCase);
        private readonly InkBot _inkBot;

        private ChatServer()
        {
            Sync = new object();
            _inkBot = new InkBot(this, GetContact(InkBotUri));
        }

        /// <summary>
        /// The server of this process.
        /// </summary>
        public static ChatServer Current { get { return _current; } }

        /// <summary>
        /// Guards all client and server state.
        /// </summary>
        internal object Sync { get; private set; }

        /// <summary>
        /// A new client (Uninitialized) connected to this server.
        /// </summary>
        public LyncClient CreateClient()
        {
            return new LyncClient(this);
        }

        public bool IsSignedIn(string userUri)
        {
            lock (Sync)
            {
                return _signedIn.Exists(client => string.Equals(client.SignedInUri, userUri, StringComparison.OrdinalIgnoreCase));
            }
        }

        /// <summary>
        /// Signs every client of the user out, as a server does when the session is taken away.
        /// </summary>
        public void SignOut(string userUri)
        {
            lock (Sync)
            {
                foreach (LyncClient client in _signedIn.ToArray())
                {
                    if (string.Equals(client.SignedInUri, userUri, StringComparison.OrdinalIgnoreCase))
                    {
                        client.SignOutByServer();
                    }
                }
            }
        }

        /// <summary>
        /// The user's next sign-in raises CredentialRequested instead of signing in.
        /// </summary>
        public void AskForCredentialsAtNextSignIn(string userUri)
        {
            lock (Sync)
            {
                _askForCredentials.Add(userUri);
            }
        }

        internal Contact GetContact(string uri)
        {
            lock (Sync)
            {
                Contact contact;
                if (!_contacts.TryGetValue(uri, out contact))
                {
                    contact = new Contact(uri);
                    _contacts.Add(uri, contact);
                }
                return contact;
            }
        }

        /// <summary>
        /// Returns false when the server asks for credentials. Called under the lock.
        /// </summary>
        internal bool SignIn(LyncClient client, string userUri)
        {
            if (_askForCredentials.Remove(userUri))
            {
                return false;
            }
            _signedIn.Add(client);
            return true;
        }

        /// <summary>
        /// Called under the lock.
        /// </summary>
        internal void SignedOut(LyncClient client)
        {
            _signedIn.Remove(client);
        }

        /// <summary>
        /// Called under the lock.
        /// </summary>
        internal Session GetConference(string conferenceUri)
        {
            Session session;
            if (!_conferences.TryGetValue(conferenceUri, out session))
            {
                session = new Session(this, conferenceUri);
                _conferences.Add(conferenceUri, session);
            }
            return session;
        }

        /// <summary>
        /// Called under the lock.
        /// </summary>
        internal void ConferenceEnded(Session session)
        {
            _conferences.Remove(session.ConferenceUri);
        }

        /// <summary>
        /// Each client signed in as the contact gets the conversation; the ink bot joins itself.
        /// Called under the lock.
        /// </summary>
        internal void Invite(Session session, Contact contact)
        {
            if (contact == _inkBot.Contact)
            {
                session.Join(_inkBot);
                return;
            }

            foreach (LyncClient client in _signedIn.ToArray())
            {
                if (GetContact(client.SignedInUri) == contact && !session.HasClient(client))
                {
                    session.Join(new Conversation.Conversation(client, session, ConversationState.Active));
                }
            }
        }
    }
}
