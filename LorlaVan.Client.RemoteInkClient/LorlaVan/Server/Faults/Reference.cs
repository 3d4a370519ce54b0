namespace LorlaVan.Server.Faults {
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Runtime.Serialization.DataContractAttribute(Name="SubscriptionFault", Namespace="http://schemas.datacontract.org/2004/07/LorlaVan.Server.Faults")]
    public partial class SubscriptionFault : object, System.Runtime.Serialization.IExtensibleDataObject {
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        
        private string ConferenceIdField;
        
        private int ErrorCodeField;
        
        private string UserIdField;
        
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
        public string ConferenceId {
            get {
                return this.ConferenceIdField;
            }
            set {
                this.ConferenceIdField = value;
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
        public string UserId {
            get {
                return this.UserIdField;
            }
            set {
                this.UserIdField = value;
            }
        }
    }
}


/// <remarks/>
[System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
[System.Diagnostics.DebuggerStepThroughAttribute()]
public partial class RemoteInkServiceClient : System.ServiceModel.DuplexClientBase<IRemoteInk>, IRemoteInk {
    
    /// <remarks/>
    public RemoteInkServiceClient(System.ServiceModel.InstanceContext callbackInstance) : 
            base(callbackInstance)
    {
    }
    
    /// <remarks/>
    public RemoteInkServiceClient(System.ServiceModel.InstanceContext callbackInstance, string endpointConfigurationName) : 
            base(callbackInstance, endpointConfigurationName)
    {
    }
    
    /// <remarks/>
    public RemoteInkServiceClient(System.ServiceModel.InstanceContext callbackInstance, string endpointConfigurationName, string remoteAddress) : 
            base(callbackInstance, endpointConfigurationName, remoteAddress)
    {
    }
    
    /// <remarks/>
    public RemoteInkServiceClient(System.ServiceModel.InstanceContext callbackInstance, string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
            base(callbackInstance, endpointConfigurationName, remoteAddress)
    {
    }
    
    /// <remarks/>
    public RemoteInkServiceClient(System.ServiceModel.InstanceContext callbackInstance, System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
            base(callbackInstance, binding, remoteAddress)
    {
    }
    
    /// <remarks/>
    public string SubscribeView(string confid, string userId) {
        return base.Channel.SubscribeView(confid, userId);
    }
    
    /// <remarks/>
    public void SubscribeHost(string confid, string userId, bool inkstate, string properties) {
        base.Channel.SubscribeHost(confid, userId, inkstate, properties);
    }
    
    /// <remarks/>
    public void SendMessage(string confid, string message, int type) {
        base.Channel.SendMessage(confid, message, type);
    }
    
    /// <remarks/>
    public void UnSubscribe(string confid) {
        base.Channel.UnSubscribe(confid);
    }
}
