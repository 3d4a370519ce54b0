// What Mono's WCF needs to reach the proxy service through the client's configured endpoints
// (app.config, with the fault replies of ../Shared/MonoFaultReplies.cs); .NET needs none of it.
using System.ServiceModel;

// Mono looks up an endpoint's contract name as a type: first by that full name in each loaded
// assembly, and failing that by scanning the assembly's types, which throws on the client library's
// WPF types. These empty contracts, loaded before the library, answer the first look-up.
namespace ProxyServiceReference
{
    [ServiceContract]
    internal interface IRemoteInkProxy
    {
    }
}

namespace ShutdownServiceReference
{
    [ServiceContract]
    internal interface IShutdown
    {
    }
}
