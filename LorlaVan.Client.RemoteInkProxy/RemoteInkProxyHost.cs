/*
 * WCF contracts of the ink proxy service: a session-bound duplex service whose clients initialize,
 * subscribe, send messages and unsubscribe, and receive messages, log lines and forced sign-out
 * notices through a one-way callback contract. A separate contract exposes Shutdown, and
 * IOperationContext wraps getting a typed callback channel and the current instance context.
 */
using Smart.ConnectorForLync.Shared;
using LorlaVan.Shared.Logging;
using System;
using System.ServiceModel;

namespace LorlaVan.Client.RemoteInkProxy
{
    //==============================================================================================
    public interface IOperationContext
    {
        /// <summary>
        /// Returns the caller's duplex channel typed as T, for example IRemoteInkProxyCallback.
        /// </summary>
        T GetCallbackChannel<T>();

        InstanceContext GetInstanceContext();
    }

    //==============================================================================================
    [ServiceContract(SessionMode = SessionMode.Required, CallbackContract = typeof(IRemoteInkProxyCallback))]
    public interface IRemoteInkProxy
    {
        #region Public methods

        /// <summary>
        /// Each FaultContract names a typed fault this operation may send back to the client; other
        /// exceptions reach the client as untyped faults.
        /// </summary>
        [FaultContract(typeof(SignInFault))]
        [FaultContract(typeof(IllegalArgumentFault))]
        [FaultContract(typeof(ClientNotFoundFault))]
        [FaultContract(typeof(CredentialFault))]
        [OperationContract]
        void Initialize(string conferenceId, string userUri, ClientType clientType, string inkServerSIPAddress);
        //==============================================================================================
        [FaultContract(typeof(ClientNotFoundFault))]
        [FaultContract(typeof(InvalidStateFault))]
        [FaultContract(typeof(SubscribeFault))]
        [FaultContract(typeof(InkConferenceNotFoundFault))]
        [FaultContract(typeof(LicenseNotAvailableFault))]
        [FaultContract(typeof(StartIMFault))]
        [OperationContract]
        void Subscribe(RequesterType requesterType, Boolean inkEnabled);
        //==============================================================================================
        [FaultContract(typeof(InvalidStateFault))]
        [OperationContract]
        void Unsubscribe();
        //==============================================================================================
        [FaultContract(typeof(InvalidStateFault))]
        [FaultContract(typeof(IllegalArgumentFault))]
        [FaultContract(typeof(ClientNotFoundFault))]
        [OperationContract]
        void SendMessage(string message);

        #endregion
    }

    //==============================================================================================
    public interface IRemoteInkProxyCallback
    {
        #region Public methods

        /// <summary>
        /// One-way, so the service does not wait for the client to handle the call, and a slow
        /// client does not hold up the sender.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void OnMessage(string source, string message);

        [OperationContract(IsOneWay = true)]
        void OnLog(string message, MessageSeverity severity);

        [OperationContract(IsOneWay = true)]
        void OnForcedSignOut();

        #endregion
    }

    //==============================================================================================
    [ServiceContract]
    public interface IShutdown
    {
        #region Public methods

        /// <summary>
        /// IShutdown is a plain request-reply contract, separate from the session-required duplex
        /// contract.
        /// </summary>
        [OperationContract]
        void Shutdown();

        #endregion
    }
}
