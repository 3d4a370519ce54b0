namespace RemoteInkClient.ProxyServiceReference
{
[System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
[System.ServiceModel.ServiceContractAttribute(ConfigurationName="ProxyServiceReference.IRemoteInkProxy", CallbackContract=typeof(IRemoteInkProxyCallback), SessionMode=System.ServiceModel.SessionMode.Required)]
public interface IRemoteInkProxy
{
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IRemoteInkProxy/Initialize", ReplyAction="http://tempuri.org/IRemoteInkProxy/InitializeResponse")]
    [System.ServiceModel.FaultContractAttribute(typeof(RemoteInkClient.ProxyServiceReference.SignInFault), Action="http://tempuri.org/IRemoteInkProxy/InitializeSignInFaultFault", Name="SignInFault", Namespace="http://schemas.datacontract.org/2004/07/LorlaVan.Client.RemoteInkProxy")]
    [System.ServiceModel.FaultContractAttribute(typeof(RemoteInkClient.ProxyServiceReference.IllegalArgumentFault), Action="http://tempuri.org/IRemoteInkProxy/InitializeIllegalArgumentFaultFault", Name="IllegalArgumentFault", Namespace="http://schemas.datacontract.org/2004/07/LorlaVan.Client.RemoteInkProxy")]
    [System.ServiceModel.FaultContractAttribute(typeof(RemoteInkClient.ProxyServiceReference.ClientNotFoundFault), Action="http://tempuri.org/IRemoteInkProxy/InitializeClientNotFoundFaultFault", Name="ClientNotFoundFault", Namespace="http://schemas.datacontract.org/2004/07/LorlaVan.Client.RemoteInkProxy")]
    [System.ServiceModel.FaultContractAttribute(typeof(RemoteInkClient.ProxyServiceReference.CredentialFault), Action="http://tempuri.org/IRemoteInkProxy/InitializeCredentialFaultFault", Name="CredentialFault", Namespace="http://schemas.datacontract.org/2004/07/LorlaVan.Client.RemoteInkProxy")]
    void Initialize(string conferenceId, string userUri, Smart.ConnectorForLync.Shared.ClientType clientType, string inkServerSIPAddress);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IRemoteInkProxy/Initialize", ReplyAction="http://tempuri.org/IRemoteInkProxy/InitializeResponse")]
    System.Threading.Tasks.Task InitializeAsync(string conferenceId, string userUri, Smart.ConnectorForLync.Shared.ClientType clientType, string inkServerSIPAddress);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IRemoteInkProxy/Subscribe", ReplyAction="http://tempuri.org/IRemoteInkProxy/SubscribeResponse")]
    [System.ServiceModel.FaultContractAttribute(typeof(RemoteInkClient.ProxyServiceReference.InkConferenceNotFoundFault), Action="http://tempuri.org/IRemoteInkProxy/SubscribeInkConferenceNotFoundFaultFault" +
        "", Name="InkConferenceNotFoundFault", Namespace="http://schemas.datacontract.org/2004/07/LorlaVan.Client.RemoteInkProxy")]
    [System.ServiceModel.FaultContractAttribute(typeof(RemoteInkClient.ProxyServiceReference.LicenseNotAvailableFault), Action="http://tempuri.org/IRemoteInkProxy/SubscribeLicenseNotAvailableFaultFault" +
        "", Name="LicenseNotAvailableFault", Namespace="http://schemas.datacontract.org/2004/07/LorlaVan.Client.RemoteInkProxy")]
    [System.ServiceModel.FaultContractAttribute(typeof(RemoteInkClient.ProxyServiceReference.SubscribeFault), Action="http://tempuri.org/IRemoteInkProxy/SubscribeSubscribeFaultFault", Name="SubscribeFault", Namespace="http://schemas.datacontract.org/2004/07/LorlaVan.Client.RemoteInkProxy")]
    [System.ServiceModel.FaultContractAttribute(typeof(RemoteInkClient.ProxyServiceReference.StartIMFault), Action="http://tempuri.org/IRemoteInkProxy/SubscribeStartIMFaultFault", Name="StartIMFault", Namespace="http://schemas.datacontract.org/2004/07/LorlaVan.Client.RemoteInkProxy")]
    [System.ServiceModel.FaultContractAttribute(typeof(RemoteInkClient.ProxyServiceReference.ClientNotFoundFault), Action="http://tempuri.org/IRemoteInkProxy/SubscribeClientNotFoundFaultFault", Name="ClientNotFoundFault", Namespace="http://schemas.datacontract.org/2004/07/LorlaVan.Client.RemoteInkProxy")]
    [System.ServiceModel.FaultContractAttribute(typeof(RemoteInkClient.ProxyServiceReference.InvalidStateFault), Action="http://tempuri.org/IRemoteInkProxy/SubscribeInvalidStateFaultFault", Name="InvalidStateFault", Namespace="http://schemas.datacontract.org/2004/07/LorlaVan.Client.RemoteInkProxy")]
    void Subscribe(Smart.ConnectorForLync.Shared.RequesterType requesterType, bool inkEnabled);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IRemoteInkProxy/Subscribe", ReplyAction="http://tempuri.org/IRemoteInkProxy/SubscribeResponse")]
    System.Threading.Tasks.Task SubscribeAsync(Smart.ConnectorForLync.Shared.RequesterType requesterType, bool inkEnabled);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IRemoteInkProxy/Unsubscribe", ReplyAction="http://tempuri.org/IRemoteInkProxy/UnsubscribeResponse")]
    [System.ServiceModel.FaultContractAttribute(typeof(RemoteInkClient.ProxyServiceReference.InvalidStateFault), Action="http://tempuri.org/IRemoteInkProxy/UnsubscribeInvalidStateFaultFault", Name="InvalidStateFault", Namespace="http://schemas.datacontract.org/2004/07/LorlaVan.Client.RemoteInkProxy")]
    void Unsubscribe();
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IRemoteInkProxy/Unsubscribe", ReplyAction="http://tempuri.org/IRemoteInkProxy/UnsubscribeResponse")]
    System.Threading.Tasks.Task UnsubscribeAsync();
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IRemoteInkProxy/SendMessage", ReplyAction="http://tempuri.org/IRemoteInkProxy/SendMessageResponse")]
    [System.ServiceModel.FaultContractAttribute(typeof(RemoteInkClient.ProxyServiceReference.IllegalArgumentFault), Action="http://tempuri.org/IRemoteInkProxy/SendMessageIllegalArgumentFaultFault", Name="IllegalArgumentFault", Namespace="http://schemas.datacontract.org/2004/07/LorlaVan.Client.RemoteInkProxy")]
    [System.ServiceModel.FaultContractAttribute(typeof(RemoteInkClient.ProxyServiceReference.ClientNotFoundFault), Action="http://tempuri.org/IRemoteInkProxy/SendMessageClientNotFoundFaultFault", Name="ClientNotFoundFault", Namespace="http://schemas.datacontract.org/2004/07/LorlaVan.Client.RemoteInkProxy")]
    [System.ServiceModel.FaultContractAttribute(typeof(RemoteInkClient.ProxyServiceReference.InvalidStateFault), Action="http://tempuri.org/IRemoteInkProxy/SendMessageInvalidStateFaultFault", Name="InvalidStateFault", Namespace="http://schemas.datacontract.org/2004/07/LorlaVan.Client.RemoteInkProxy")]
    void SendMessage(string message);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IRemoteInkProxy/SendMessage", ReplyAction="http://tempuri.org/IRemoteInkProxy/SendMessageResponse")]
    System.Threading.Tasks.Task SendMessageAsync(string message);
}

[System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
public interface IRemoteInkProxyCallback
{
    
    [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://tempuri.org/IRemoteInkProxy/OnMessage")]
    void OnMessage(string source, string message);
    
    [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://tempuri.org/IRemoteInkProxy/OnLog")]
    void OnLog(string message, LorlaVan.Shared.Logging.MessageSeverity severity);
    
    [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://tempuri.org/IRemoteInkProxy/OnForcedSignOut")]
    void OnForcedSignOut();
}
}
