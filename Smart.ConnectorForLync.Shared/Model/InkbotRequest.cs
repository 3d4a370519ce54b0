/*
 * Request message that SerializableModel turns to and from XML under the root element
 * InkbotRequest, with one child element per public property. Enum properties are written as their
 * member names. The five-argument constructor fills every property, while the empty one leaves
 * them at defaults for the serializer to populate.
 */
namespace Smart.ConnectorForLync.Shared.Model
{
    using System.Xml.Serialization;

    [XmlRoot("InkbotRequest")]
    public class InkbotRequest : SerializableModel<InkbotRequest>
    {
        /// <summary>
        /// XmlSerializer needs this public parameterless constructor to build instances during
        /// Deserialize.
        /// </summary>
        public InkbotRequest()
        {
        }

        public InkbotRequest(RequesterType requesterType, string confURIConvID, ClientType clientType, string clientVersion, bool isInkEnabled)
        {
            this.RequesterType = requesterType;
            // The confURIConvID argument lands in ConferenceURIConversationID, which is also the
            // XML element name.
            this.ConferenceURIConversationID = confURIConvID;
            this.ClientType = clientType;
            this.ClientVersion = clientVersion;
            this.IsInkEnabled = isInkEnabled;
        }

        public RequesterType RequesterType
        {
            get;
            set;
        }

        public string ConferenceURIConversationID
        {
            get;
            set;
        }

        public ClientType ClientType
        {
            get;
            set;
        }

        public string ClientVersion
        {
            get;
            set;
        }

        public bool IsInkEnabled
        {
            get;
            set;
        }
    }
}
