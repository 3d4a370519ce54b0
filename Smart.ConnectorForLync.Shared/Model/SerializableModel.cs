/*
 * Shared XML round-trip for message classes, where T names the derived class itself. Serialize
 * writes the instance's runtime type, and the static Deserialize reads into T. Both log any
 * failure and then rethrow it.
 */
namespace Smart.ConnectorForLync.Shared.Model
{
    using System;
    using System.IO;
    using System.Text;
    using System.Xml.Serialization;

    using LorlaVan.Shared.Logging;

    public abstract class SerializableModel<T> where T : class
    {
        public string Serialize()
        {
            try
            {
                StringBuilder sb = new StringBuilder();
                StringWriter writer = new StringWriter(sb);
                // Uses the runtime type, so a subclass's own properties and XmlRoot name are
                // written.
                XmlSerializer serializer = new XmlSerializer(this.GetType());
                serializer.Serialize(writer, this);
                return sb.ToString();
            }
            catch (Exception ex)
            {
                Logger.Instance.Log("Error building XML string: ", ex, MessageSeverity.Error);
                // Rethrows with throw; so the original exception and its stack reach the caller
                // after logging.
                throw;
            }
        }

        public static T Deserialize(string xml)
        {
            try
            {
                // A null or empty string is rejected before parsing; the resulting exception is
                // logged and rethrown like any other failure.
                if (string.IsNullOrEmpty(xml))
                {
                    throw new ArgumentNullException("XML string cannot be null or empty.");
                }

                StringReader reader = new StringReader(xml);
                XmlSerializer serializer = new XmlSerializer(typeof(T));
                // If the parsed object is not a T, as yields null rather than throwing.
                return serializer.Deserialize(reader) as T;
            }
            catch (Exception ex)
            {
                Logger.Instance.Log("Error deserializing XML string: " + xml, ex, MessageSeverity.Error);
                throw;
            }
        }
    }
}
