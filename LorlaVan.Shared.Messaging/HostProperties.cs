using System.Collections.Generic;
using System.Runtime.Serialization;

namespace LorlaVan.Shared.Messaging
{
    /// <summary>
    /// The host's properties by name; each value is itself a serialized message.
    /// </summary>
    [CollectionDataContract(ItemName = "Property", KeyName = "Name", ValueName = "Value")]
    public class HostProperties : Dictionary<string, string>, IRemoteMessage
    {
    }
}
