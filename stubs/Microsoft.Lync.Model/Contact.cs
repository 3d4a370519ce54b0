// Stand-in for the chat client SDK (Microsoft.Lync.Model): a contact. The stand-in server keeps one
// instance per address, so contacts compare by reference.
namespace Microsoft.Lync.Model
{
    public partial class Contact
    {
        internal Contact(string uri)
        {
            Uri = uri;
        }

        public string Uri { get; private set; }
    }
}
