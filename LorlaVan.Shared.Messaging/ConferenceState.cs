using System.Runtime.Serialization;

namespace LorlaVan.Shared.Messaging
{
    /// <summary>
    /// The host's current state, sent to viewers that ask for it with a ConferenceStateRequest.
    /// </summary>
    [DataContract]
    public class ConferenceState : IRemoteMessage
    {
        public ConferenceState(bool inkEnabled, HostProperties hostProperties)
        {
            RemoteInkEnabled = inkEnabled;
            HostProperties = hostProperties;
        }

        [DataMember]
        public bool RemoteInkEnabled { get; set; }

        [DataMember]
        public HostProperties HostProperties { get; private set; }
    }
}
