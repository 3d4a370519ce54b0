/*
 * Empty data contracts naming the fault details the proxy service reports. The data contract
 * serializer matches a type by both Name and Namespace, so a fault is recognised only when both
 * strings equal what the proxy sends. Callers tell failures apart by the type alone.
 */
using System.Runtime.Serialization;

namespace RemoteInkClient.ProxyServiceReference
{
    // The faults the proxy service sends (its LorlaVan.Client.RemoteInkProxy Faults); none carries data.

    [DataContract(Name = "SignInFault", Namespace = "http://schemas.datacontract.org/2004/07/LorlaVan.Client.RemoteInkProxy")]
    public class SignInFault
    {
    }

    /// <summary>
    /// Name is set explicitly, so renaming a class here leaves its wire name unchanged.
    /// </summary>
    [DataContract(Name = "IllegalArgumentFault", Namespace = "http://schemas.datacontract.org/2004/07/LorlaVan.Client.RemoteInkProxy")]
    public class IllegalArgumentFault
    {
    }

    [DataContract(Name = "ClientNotFoundFault", Namespace = "http://schemas.datacontract.org/2004/07/LorlaVan.Client.RemoteInkProxy")]
    public class ClientNotFoundFault
    {
    }

    [DataContract(Name = "CredentialFault", Namespace = "http://schemas.datacontract.org/2004/07/LorlaVan.Client.RemoteInkProxy")]
    public class CredentialFault
    {
    }

    /// <summary>
    /// All nine contracts share this Namespace, the default form for the proxy's namespace; editing
    /// it in one place breaks only that fault's matching.
    /// </summary>
    [DataContract(Name = "InkConferenceNotFoundFault", Namespace = "http://schemas.datacontract.org/2004/07/LorlaVan.Client.RemoteInkProxy")]
    public class InkConferenceNotFoundFault
    {
    }

    [DataContract(Name = "LicenseNotAvailableFault", Namespace = "http://schemas.datacontract.org/2004/07/LorlaVan.Client.RemoteInkProxy")]
    public class LicenseNotAvailableFault
    {
    }

    [DataContract(Name = "SubscribeFault", Namespace = "http://schemas.datacontract.org/2004/07/LorlaVan.Client.RemoteInkProxy")]
    public class SubscribeFault
    {
    }

    [DataContract(Name = "StartIMFault", Namespace = "http://schemas.datacontract.org/2004/07/LorlaVan.Client.RemoteInkProxy")]
    public class StartIMFault
    {
    }

    [DataContract(Name = "InvalidStateFault", Namespace = "http://schemas.datacontract.org/2004/07/LorlaVan.Client.RemoteInkProxy")]
    public class InvalidStateFault
    {
    }
}
