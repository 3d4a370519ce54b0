// Stand-in for the ink server behind IRemoteInk (the real one is a separate server product that
// also owns the licence pool). It serves the client's IRemoteInk contract over net.tcp on this
// machine. Like every licence-server stand-in it always refuses host subscriptions; since no host
// can subscribe, no ink conference ever exists, so viewers are told so, and messages and
// unsubscriptions from sessions that are not subscribed are refused.
using System;
using System.ServiceModel;
using LorlaVan.Server.Faults;
using LorlaVan.Shared.Messaging;
using Smart.ConnectorForLync.Shared;

namespace LorlaVan.Stubs.RemoteInkServer
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession)]
    public class RemoteInkService : IRemoteInk
    {
        public void SubscribeHost(string confid, string userId, bool inkstate, string properties)
        {
            throw SubscriptionRefused(confid, userId, InkbotResponseCode.LicenseNotAvailable, "No licence is available for a host.");
        }

        public string SubscribeView(string confid, string userId)
        {
            throw SubscriptionRefused(confid, userId, InkbotResponseCode.RequestedInkConferenceNotFound, "No ink conference exists for " + confid + ".");
        }

        /// <summary>
        /// Every subscription is refused, so no session is ever subscribed to the conference it
        /// sends to.
        /// </summary>
        public void SendMessage(string confid, string message, int type)
        {
            var fault = new MessagingFault { ErrorCode = (int)MessageFaultCode.Permission, MessageType = type };
            throw new FaultException<MessagingFault>(fault, "The session is not subscribed to " + confid + ".");
        }

        public void UnSubscribe(string confid)
        {
            throw SubscriptionRefused(confid, null, InkbotResponseCode.RequestedInkConferenceNotFound, "The session is not subscribed to " + confid + ".");
        }

        private static FaultException<SubscriptionFault> SubscriptionRefused(string confid, string userId, InkbotResponseCode code, string reason)
        {
            var fault = new SubscriptionFault { ConferenceId = confid, UserId = userId, ErrorCode = (int)code };
            return new FaultException<SubscriptionFault>(fault, reason);
        }
    }

    /// <summary>
    /// Hosts the service at net.tcp://localhost:PORT/RemoteInk, the address ServerFinderUtil builds.
    /// </summary>
    public class RemoteInkServerHost : IDisposable
    {
        private readonly ServiceHost host;

        public RemoteInkServerHost(ushort port)
        {
            host = new ServiceHost(typeof(RemoteInkService));
            var binding = new NetTcpBinding(SecurityMode.None);
            host.AddServiceEndpoint(typeof(IRemoteInk), binding, string.Format("net.tcp://localhost:{0}/RemoteInk", port));
            host.Open();
        }

        public void Dispose()
        {
            host.Close();
        }
    }

    public static class Program
    {
        public static void Main(string[] args)
        {
            ushort port = args.Length > 0 ? ushort.Parse(args[0]) : (ushort)8733;
            using (new RemoteInkServerHost(port))
            {
                Console.WriteLine("Ink server stand-in listening on net.tcp://localhost:{0}/RemoteInk; press Enter to stop.", port);
                Console.ReadLine();
            }
        }
    }
}
