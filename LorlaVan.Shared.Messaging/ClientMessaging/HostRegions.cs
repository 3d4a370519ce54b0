using System.Collections.Generic;
using System.Runtime.Serialization;
using LorlaVan.Shared.Messaging;

namespace LorlaVan.Shared.ClientMessaging
{
    /// <summary>
    /// The host's screen regions, in list order.
    /// </summary>
    [DataContract]
    public class HostRegions : IRemoteMessage
    {
        [DataMember]
        public List<HostRegion> RegionList { get; set; }
    }
}
