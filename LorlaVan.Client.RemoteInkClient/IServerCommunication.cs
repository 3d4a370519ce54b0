/*
 * Internal contract for talking to the ink server: set up the endpoint with conference, user,
 * client type and password, subscribe as host or viewer, send messages, and unsubscribe.
 * Operations report success as a bool; the send calls also give back a fault code, and incoming
 * messages arrive through OnMessageReceived with their source.
 */
using System;

using System.ServiceModel;

using Smart.ConnectorForLync.Shared;
using LorlaVan.Shared.Messaging;
using LorlaVan.Server.Faults;

namespace LorlaVan.Client.RemoteInkClient
{
    public delegate void OnMessageReceivedHandler(string source, IRemoteMessage remoteMessage);

    internal interface IServerCommunication : IDisposable
    {
        event OnMessageReceivedHandler OnMessageReceived;

        bool InitializeInkEndPoint(string conference, string userId, ClientType clientType, string userPassword);
        bool IsConnectionOpened();

        bool TrySubscribeHost(bool inkEnabled, HostProperties hostProperties);
        bool TrySubscribeView(out String response);

        bool TryUnSubscribe();

        // this is used to send message
        bool TrySendMessage(IRemoteMessage remoteMessage, MessageType messageType, out MessageFaultCode faultCode);
        /// <summary>
        /// Overload that addresses the message to a single recipient.
        /// </summary>
        bool TrySendMessage(string recipient, IRemoteMessage remoteMessage, MessageType messageType, out MessageFaultCode faultCode);

        bool TerminationPending { get; set; }
    }
}
