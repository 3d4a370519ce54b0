namespace LorlaVan.Client.RemoteInkClient
{
    // Valid for a single execution run only
    //  The intent is chain-of-responsibility pattern flow, where DNS-lookup is 
    //  the fail-safe
    //      The chain of responsibility pattern is implemented by creating a 
    //      chain of receiver objects for a request. This pattern decouples 
    //      senders and receivers of requests based on type of request
    public interface IServerFinderFactory
    {
        IServerFinderCache GetCache();
        /// <summary>
        /// Returns the head of the chain. Callers call Find on it and move to Fallback whenever it
        /// returns null.
        /// </summary>
        IServerFinder GetFinderChain();
    }
}
