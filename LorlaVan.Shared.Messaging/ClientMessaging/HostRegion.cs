using System.Collections.Generic;
using System.Drawing;
using System.Runtime.Serialization;

namespace LorlaVan.Shared.ClientMessaging
{
    /// <summary>
    /// One region of the host's screen, made of rectangles; ink may go only on ink-aware regions.
    /// </summary>
    [DataContract]
    public class HostRegion
    {
        [DataMember]
        public bool IsInkAware { get; set; }

        [DataMember]
        public List<Rectangle> RectangleList { get; set; }
    }
}
