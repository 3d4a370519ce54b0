using System.Runtime.Serialization;

namespace LorlaVan.Shared.Messaging
{
    /// <summary>
    /// A change of one named property; for host properties the value is a serialized message.
    /// </summary>
    [DataContract]
    public class StateChange : IRemoteMessage
    {
        [DataMember]
        public string PropertyName { get; set; }

        [DataMember]
        public string PropertyValue { get; set; }
    }
}
