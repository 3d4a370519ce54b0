using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Xml;
using LorlaVan.Shared.ClientMessaging;

namespace LorlaVan.Shared.Messaging
{
    /// <summary>
    /// Turns messages into XML and back. The root element names the concrete message type, so
    /// the text alone tells which type to read.
    /// </summary>
    public static class MessageSerializer
    {
        private static readonly Dictionary<Type, DataContractSerializer> serializers = new Dictionary<Type, DataContractSerializer>();

        static MessageSerializer()
        {
            Type[] messageTypes =
            {
                typeof(ConferenceState), typeof(ConferenceStateRequest), typeof(HostProperties), typeof(StateChange),
                typeof(AnnotationHeader), typeof(AnnotationSegment), typeof(AnnotationFooter),
                typeof(AnnotationAcknowledgement), typeof(HostRegions), typeof(ScreenBounds)
            };

            foreach (var type in messageTypes)
            {
                serializers.Add(type, new DataContractSerializer(type));
            }
        }

        /// <summary>
        /// Returns false for null or for a message of a type this class does not know.
        /// </summary>
        public static bool SerializeToXmlString(IRemoteMessage message, out string xml)
        {
            xml = null;
            DataContractSerializer serializer;

            if (message == null || !serializers.TryGetValue(message.GetType(), out serializer))
            {
                return false;
            }

            var text = new StringWriter();
            using (var writer = XmlWriter.Create(text, new XmlWriterSettings { OmitXmlDeclaration = true }))
            {
                serializer.WriteObject(writer, message);
            }

            xml = text.ToString();
            return true;
        }

        /// <summary>
        /// Returns false, leaving message null, for text that is not XML of a known message.
        /// </summary>
        public static bool DeserializeXMLString(out IRemoteMessage message, string xml)
        {
            message = null;

            if (string.IsNullOrEmpty(xml))
            {
                return false;
            }

            try
            {
                using (var reader = XmlReader.Create(new StringReader(xml)))
                {
                    reader.MoveToContent();

                    foreach (var serializer in serializers.Values)
                    {
                        if (serializer.IsStartObject(reader))
                        {
                            message = serializer.ReadObject(reader) as IRemoteMessage;
                            return message != null;
                        }
                    }
                }
            }
            catch (Exception)
            {
                // Bad text fails as XmlException or SerializationException, or (under Mono's
                // reflection-based reader) wrapped in a TargetInvocationException; all mean no message.
            }

            message = null;
            return false;
        }
    }
}
