/*
 * Accepts a found server endpoint address so a cache can store it.
 */
using System.ServiceModel;

namespace LorlaVan.Client.RemoteInkClient
{
    public interface IServerFinderCache
    {
        void Cache(EndpointAddress serverAddress);
    }
}
