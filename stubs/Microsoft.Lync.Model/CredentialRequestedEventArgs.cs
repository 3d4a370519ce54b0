// Stand-in for the chat client SDK (Microsoft.Lync.Model): arguments of LyncClient.CredentialRequested.
using System;

namespace Microsoft.Lync.Model
{
    public class CredentialRequestedEventArgs : EventArgs
    {
        internal CredentialRequestedEventArgs()
        {
        }
    }
}
