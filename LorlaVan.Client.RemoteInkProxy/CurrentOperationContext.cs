using System.ServiceModel;

namespace LorlaVan.Client.RemoteInkProxy
{
    /// <summary>
    /// Returns the default or null when there is no current WCF operation, so callers outside a
    /// service call do not throw.
    /// </summary>
    internal class CurrentOperationContext : IOperationContext
    {
        /// <summary>
        /// Gets a callback channel to the Service which send a message back to the client
        /// </summary>
        public T GetCallbackChannel<T>()
        {
            if (OperationContext.Current == null)
            {
                // For a reference type T this is null, and callers must check for it before using
                // the channel.
                return default(T);
            }

            return OperationContext.Current.GetCallbackChannel<T>();
        }

        /// <summary>
        /// Gets the ServiceHost instance context
        /// </summary>
        public InstanceContext GetInstanceContext()
        {
            if (OperationContext.Current == null)
            {
                return null;
            }

            return OperationContext.Current.InstanceContext;
        }
    }
}
