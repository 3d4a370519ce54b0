/*
 * Carries the host's verdict, ACK or NACK, on one stroke, matched by its AnnotationGuid; it is its
 * own IRemoteMessage rather than an AnnotationMessage.
 */
using System;
using System.Runtime.Serialization;
using LorlaVan.Shared.Messaging;

namespace LorlaVan.Shared.ClientMessaging
{
    /// <summary>
    /// The host's answer to a stroke.
    /// </summary>
    [DataContract]
    public class AnnotationAcknowledgement : IRemoteMessage
    {
        public enum Acknowledgement_Code
        {
            ACK,
            NACK
        }

        [DataMember]
        public Guid AnnotationGuid { get; set; }

        [DataMember]
        public Acknowledgement_Code AckCode { get; set; }
    }
}
