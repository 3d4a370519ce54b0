// Stand-in for the chat client SDK (Microsoft.Lync.Model): what the WPF client asks of the user's
// running client. GetClient(false) gives the client a caller started with StandIn.RunningClient
// (the same instance on every call) and ClientNotFoundException while none runs.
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
        private static LyncClient _running;

        static partial void GetRunningClient(ref LyncClient client)
        {
            lock (_sideBySideLock)
            {
                if (_running != null && !_running.IsShutDown)
                {
                    client = _running;
                }
            }
        }

        /// <summary>
        /// Set by StandIn.RunningClient.
        /// </summary>
        internal static LyncClient Running
        {
            get
            {
                lock (_sideBySideLock)
                {
                    return _running;
                }
            }
            set
            {
                lock (_sideBySideLock)
                {
                    _running = value;
                }
            }
        }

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
