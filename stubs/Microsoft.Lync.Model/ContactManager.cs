// Stand-in for the chat client SDK (Microsoft.Lync.Model): looks contacts up on the stand-in server.
using Microsoft.Lync.Model.StandIn;

namespace Microsoft.Lync.Model
{
    public partial class ContactManager
    {
        private readonly ChatServer _server;

        internal ContactManager(ChatServer server)
        {
            _server = server;
        }

        public Contact GetContactByUri(string contactUri)
        {
            return _server.GetContact(contactUri);
        }
    }
}
