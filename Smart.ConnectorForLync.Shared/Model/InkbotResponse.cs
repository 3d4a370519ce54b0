/*
 * Response message with root element InkbotResponse, serialized through SerializableModel.
 */
namespace Smart.ConnectorForLync.Shared.Model
{
    using System.Xml.Serialization;

    [XmlRoot("InkbotResponse")]
    public class InkbotResponse : SerializableModel<InkbotResponse>
    {
        /// <summary>
        /// Required by XmlSerializer when Deserialize creates the object.
        /// </summary>
        public InkbotResponse()
        {
        }

        public InkbotResponse(string inkConfURI, int responseCode)
        {
            this.InkConferenceURI = inkConfURI;
            this.ResponseCode = responseCode;
        }

        public string InkConferenceURI
        {
            get;
            set;
        }

        /// <summary>
        /// Plain int rather than InkbotResponseCode, so callers cast the enum values.
        /// </summary>
        public int ResponseCode
        {
            get;
            set;
        }
    }
}
