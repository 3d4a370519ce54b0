using System.Runtime.Serialization;

namespace LorlaVan.Shared.ClientMessaging
{
    /// <summary>
    /// Ends a stroke.
    /// </summary>
    [DataContract]
    public class AnnotationFooter : AnnotationMessage
    {
    }
}
