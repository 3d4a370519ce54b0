using System.ServiceModel;

namespace LorlaVan.Client.RemoteInkClient
{
    /// <summary>
    /// Facilitates chaining a sequence of server finders. 
    /// <para>When a server finder fails (returns null) then the Find mehtod shall be delegated to the
    /// next IServerFinder in the chain. Note that the Dns server finder should always fail last.</para>
    /// </summary>
    public interface IServerFinder
    {
        EndpointAddress Find();
        /// <summary>
        /// Settable, so chains can be assembled after the finders are constructed.
        /// </summary>
        IServerFinder Fallback { get; set; }
    }
}
