using System.Runtime.Serialization;

namespace LorlaVan.Shared.Messaging
{
    /// <summary>
    /// A viewer's request for the host's ConferenceState.
    /// </summary>
    [DataContract]
    public class ConferenceStateRequest : IRemoteMessage
    {
    }
}
