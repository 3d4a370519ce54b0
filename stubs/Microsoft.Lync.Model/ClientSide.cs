// Stand-in for the chat client SDK (Microsoft.Lync.Model): what the WPF client asks of the user's
// running client. The stand-in has none: GetClient(false) throws ClientNotFoundException.
using System;
using Microsoft.Lync.Model.Extensibility;

namespace Microsoft.Lync.Model
{
    public enum LyncClientCapabilityTypes
    {
        Invalid = -1,
        None = 0,
        /// <summary>Signed in: conversations can be watched and held.</summary>
        Conversations = 1
    }

    public partial class LyncClient
    {
        private static readonly Automation _automation = new Automation();
        public static Automation GetAutomation()
        {
            return _automation;
        }

        /// <summary>
        /// The signed-in user's address, or null.
        /// </summary>
        public string Uri
        {
            get
            {
                lock (_server.Sync)
                {
                    return SignedInUri;
                }
            }
        }

        /// <summary>
        /// Invalid once shut down, None while not signed in.
        /// </summary>
        public LyncClientCapabilityTypes Capabilities
        {
            get
            {
                lock (_server.Sync)
                {
                    if (_shutDown)
                    {
                        return LyncClientCapabilityTypes.Invalid;
                    }
                    return _state == ClientState.SignedIn ? LyncClientCapabilityTypes.Conversations : LyncClientCapabilityTypes.None;
                }
            }
        }
    }
}
