using System.Drawing;
using System.Runtime.Serialization;
using LorlaVan.Shared.Messaging;

namespace LorlaVan.Shared.ClientMessaging
{
    /// <summary>
    /// The area of the host's screen that is shared.
    /// </summary>
    [DataContract]
    public class ScreenBounds : IRemoteMessage
    {
        [DataMember]
        public Rectangle Bounds { get; set; }
    }
}
