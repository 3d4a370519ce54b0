namespace RemoteInkClient.ShutdownServiceReference
{
    /// <summary>
    /// Client of the proxy's shutdown service; the endpoint is named in the application configuration.
    /// </summary>
    public partial class ShutdownClient : System.ServiceModel.ClientBase<IShutdown>, IShutdown
    {
        public ShutdownClient(string endpointConfigurationName) :
                base(endpointConfigurationName)
        {
        }

        public void Shutdown()
        {
            base.Channel.Shutdown();
        }

        public System.Threading.Tasks.Task ShutdownAsync()
        {
            return base.Channel.ShutdownAsync();
        }
    }
}
