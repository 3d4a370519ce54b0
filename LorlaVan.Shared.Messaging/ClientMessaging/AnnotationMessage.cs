using System;
using System.Runtime.Serialization;
using LorlaVan.Shared.Messaging;

namespace LorlaVan.Shared.ClientMessaging
{
    /// <summary>
    /// One part of an annotation stroke: a header, then segments, then a footer, all with the
    /// stroke's Guid.
    /// </summary>
    [DataContract]
    public abstract class AnnotationMessage : IRemoteMessage
    {
        [DataMember]
        public Guid AnnotationGuid { get; set; }
    }
}
