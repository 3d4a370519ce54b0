[System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
[System.ServiceModel.ServiceContractAttribute(Namespace="http://www.melvinor.com/2012/03/18/RemoteInkService", ConfigurationName="IClientCallback")]
public interface IClientCallback
{
    
    [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://www.melvinor.com/2012/03/18/RemoteInkService/IClientCallback/OnMessage")]
    void OnMessage(string source, string message);
}

[System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
[System.ServiceModel.ServiceContractAttribute(Namespace="http://www.melvinor.com/2012/03/18/RemoteInkService", ConfigurationName="IRemoteInk", CallbackContract=typeof(IRemoteInkCallback), SessionMode=System.ServiceModel.SessionMode.Required)]
public interface IRemoteInk
{
    
    [System.ServiceModel.OperationContractAttribute(Action="http://www.melvinor.com/2012/03/18/RemoteInkService/IRemoteInk/SubscribeView", ReplyAction="http://www.melvinor.com/2012/03/18/RemoteInkService/IRemoteInk/SubscribeViewResponse")]
    [System.ServiceModel.FaultContractAttribute(typeof(LorlaVan.Server.Faults.SubscriptionFault), Action="http://www.melvinor.com/2012/03/18/RemoteInkService/IRemoteInk/SubscribeViewSubscriptionFaultFa" +
        "ult", Name="SubscriptionFault", Namespace="http://schemas.datacontract.org/2004/07/LorlaVan.Server.Faults")]
    string SubscribeView(string confid, string userId);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://www.melvinor.com/2012/03/18/RemoteInkService/IRemoteInk/SubscribeHost", ReplyAction="http://www.melvinor.com/2012/03/18/RemoteInkService/IRemoteInk/SubscribeHostResponse")]
    [System.ServiceModel.FaultContractAttribute(typeof(LorlaVan.Server.Faults.SubscriptionFault), Action="http://www.melvinor.com/2012/03/18/RemoteInkService/IRemoteInk/SubscribeHostSubscriptionFa" +
        "ultFault", Name="SubscriptionFault", Namespace="http://schemas.datacontract.org/2004/07/LorlaVan.Server.Faults")]
    void SubscribeHost(string confid, string userId, bool inkstate, string properties);
    
    [System.ServiceModel.OperationContractAttribute(IsInitiating=false, Action="http://www.melvinor.com/2012/03/18/RemoteInkService/IRemoteInk/SendMessage", ReplyAction="http://www.melvinor.com/2012/03/18/RemoteInkService/IRemoteInk/SendMessageResponse")]
    [System.ServiceModel.FaultContractAttribute(typeof(LorlaVan.Server.Faults.MessagingFault), Action="http://www.melvinor.com/2012/03/18/RemoteInkService/IRemoteInk/SendMessageMessagingFaultFault" +
        "", Name="MessagingFault", Namespace="http://schemas.datacontract.org/2004/07/LorlaVan.Server.Faults")]
    void SendMessage(string confid, string message, int type);
    
    [System.ServiceModel.OperationContractAttribute(IsTerminating=true, IsInitiating=false, Action="http://www.melvinor.com/2012/03/18/RemoteInkService/IRemoteInk/UnSubscribe", ReplyAction="http://www.melvinor.com/2012/03/18/RemoteInkService/IRemoteInk/UnSubscribeResponse")]
    [System.ServiceModel.FaultContractAttribute(typeof(LorlaVan.Server.Faults.SubscriptionFault), Action="http://www.melvinor.com/2012/03/18/RemoteInkService/IRemoteInk/UnSubscribeSubscription" +
        "FaultFault", Name="SubscriptionFault", Namespace="http://schemas.datacontract.org/2004/07/LorlaVan.Server.Faults")]
    void UnSubscribe(string confid);
}

[System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
public interface IRemoteInkCallback
{
    
    [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://www.melvinor.com/2012/03/18/RemoteInkService/IRemoteInk/OnMessage")]
    void OnMessage(string source, string message);
}
