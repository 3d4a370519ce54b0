using System.Runtime.Serialization;

namespace LorlaVan.Shared.ClientMessaging
{
    /// <summary>
    /// One point of a stroke, in host coordinates.
    /// </summary>
    [DataContract]
    public class AnnotationSegment : AnnotationMessage
    {
        [DataMember]
        public double X { get; set; }

        [DataMember]
        public double Y { get; set; }
    }
}
