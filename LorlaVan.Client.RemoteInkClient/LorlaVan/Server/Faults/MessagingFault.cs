/*
 * A data contract for a messaging fault, carrying an error code and a message type as plain
 * integers. IExtensibleDataObject lets members the contract does not declare survive a round trip
 * through ExtensionData.
 */
namespace LorlaVan.Server.Faults {
    /// <remarks>Sent by the ink server when a message cannot be delivered.</remarks>
    [System.Runtime.Serialization.DataContractAttribute(Name="MessagingFault", Namespace="http://schemas.datacontract.org/2004/07/LorlaVan.Server.Faults")]
    public partial class MessagingFault : object, System.Runtime.Serialization.IExtensibleDataObject {
        /// <summary>
        /// Keeps members from received data that this contract does not declare, so serializing the
        /// object again writes them back.
        /// </summary>
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        
        private int ErrorCodeField;
        
        private int MessageTypeField;
        
        /// <remarks/>
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
            get {
                return this.extensionDataField;
            }
            set {
                this.extensionDataField = value;
            }
        }
        
        /// <remarks/>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int ErrorCode {
            get {
                return this.ErrorCodeField;
            }
            set {
                this.ErrorCodeField = value;
            }
        }
        
        /// <remarks/>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int MessageType {
            get {
                return this.MessageTypeField;
            }
            set {
                this.MessageTypeField = value;
            }
        }
    }
}
