using System.Runtime.Serialization;

namespace LorlaVan.Shared.ClientMessaging
{
    /// <summary>
    /// Starts a stroke. Color is packed as 0xAARRGGBB.
    /// </summary>
    [DataContract]
    public class AnnotationHeader : AnnotationMessage
    {
        [DataMember]
        public AnnotationType AnnotType { get; set; }

        [DataMember]
        public uint Color { get; set; }

        [DataMember]
        public int StrokeWidth { get; set; }
    }
}
