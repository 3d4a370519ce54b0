namespace RemoteInkClient.ShutdownServiceReference
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="ShutdownServiceReference.IShutdown")]
    public interface IShutdown
    {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IShutdown/Shutdown", ReplyAction="http://tempuri.org/IShutdown/ShutdownResponse")]
        void Shutdown();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IShutdown/Shutdown", ReplyAction="http://tempuri.org/IShutdown/ShutdownResponse")]
        System.Threading.Tasks.Task ShutdownAsync();
    }
}
