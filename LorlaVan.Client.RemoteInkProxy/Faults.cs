using System.Runtime.Serialization;

namespace LorlaVan.Client.RemoteInkProxy
{
    /// <summary>
    /// Fault Contract for sending back client not found on the Remote Ink Proxy
    /// </summary>
    [DataContract]
    public class ClientNotFoundFault
    { }

    /// <summary>
    /// Fault Contract for sending back an invalid state.
    /// </summary>
    [DataContract]
    public class InvalidStateFault
    { }

    /// <summary>
    /// Fault Contract for sending back an illegal argument.
    /// </summary>
    [DataContract]
    public class IllegalArgumentFault
    { }

    /// <summary>
    /// Fault Contract for sending back an error with the supplied credentials.
    /// </summary>
    [DataContract]
    public class CredentialFault
    { }

    /// <summary>
    /// Fault Contract for sending back an ink conference that was not found.
    /// </summary>
    [DataContract]
    public class InkConferenceNotFoundFault
    { }

    /// <summary>
    /// Fault Contract for sending back rejection of a new connection due to Out of License.
    /// </summary>
    [DataContract]
    public class LicenseNotAvailableFault
    { }

    /// <summary>
    /// Fault Contract for sending back an error related to subscribing to or unsubscribing from an ink conference.
    /// </summary>
    [DataContract]
    public class SubscribeFault
    { }

    /// <summary>
    /// Fault Contract for sending back an error related to signing in.
    /// </summary>
    [DataContract]
    public class SignInFault
    { }

    /// <summary>
    /// Fault Contract for sending back an error related to starting an IM conversation.
    /// </summary>
    [DataContract]
    public class StartIMFault
    { }
}
