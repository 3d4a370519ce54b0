using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using System.Threading.Tasks;
using LorlaVan.Client.RemoteInkClient;
using LorlaVan.Shared.Messaging;
using LorlaVan.Stubs.RemoteInkServer;
using Xunit;

namespace RemoteInkClient.Tests
{
    public class ServerCommunicationTests
    {
        /// <summary>
        /// The second test also listens on StandInPort + 1 (8394), so both ports must be free.
        /// </summary>
        private const ushort StandInPort = 8393;

        /// <summary>
        /// Find never consults Fallback and returns the same address on every call. Calls shows
        /// whether the walk reached this finder.
        /// </summary>
        private class CountingFinder : IServerFinder
        {
            private readonly EndpointAddress address;

            public CountingFinder(EndpointAddress address)
            {
                this.address = address;
            }

            public int Calls { get; private set; }

            public IServerFinder Fallback { get; set; }

            public EndpointAddress Find()
            {
                Calls++;
                return address;
            }
        }

        /// <summary>
        /// The cache finder (Config.ServiceInfo) first, then the given finders.
        /// </summary>
        private class CacheFirstFinderFactory : ServerFinderFactory
        {
            private readonly IServerFinder[] fallbacks;

            public CacheFirstFinderFactory(params IServerFinder[] fallbacks)
                : base("example.invalid", IntPtr.Zero)
            {
                this.fallbacks = fallbacks;
            }

            /// <summary>
            /// The base AddToFinderChain takes head and tail by reference. The cache finder goes
            /// first, then each fallback in the order given. The caller walks the chain from the
            /// returned head.
            /// </summary>
            public override IServerFinder GetFinderChain()
            {
                IServerFinder head = null;
                IServerFinder tail = null;
                AddToFinderChain(ref head, ref tail, new CacheServerFinder());
                foreach (IServerFinder finder in fallbacks)
                {
                    AddToFinderChain(ref head, ref tail, finder);
                }
                return head;
            }
        }

        /// <summary>
        /// An ink server that takes every subscription; its unsubscribe cannot be reached.
        /// </summary>
        private class UnreachableOnUnsubscribeServer : IRemoteInk
        {
            public readonly List<string> Subscribed = new List<string>();

            public string SubscribeView(string confid, string userId)
            {
                Subscribed.Add(userId);
                return "";
            }

            public void SubscribeHost(string confid, string userId, bool inkstate, string properties)
            {
                Subscribed.Add(userId);
            }

            public void SendMessage(string confid, string message, int type)
            {
            }

            /// <summary>
            /// The throw makes every TryUnSubscribe against this server return false.
            /// </summary>
            public void UnSubscribe(string confid)
            {
                throw new CommunicationException("The server cannot be reached.");
            }
        }

        /// <summary>
        /// GetClientProxy ignores the endpoint address and hands back the given server, so every
        /// call goes to that object. The base constructor gets conference-1, the viewer's id and
        /// two nulls.
        /// </summary>
        private class ServerCommunicationTo : ServerCommunication
        {
            private readonly IRemoteInk server;

            public ServerCommunicationTo(IRemoteInk server)
                : base("conference-1", "sip:viewer@localhost", null, null)
            {
                this.server = server;
            }

            protected override IRemoteInk GetClientProxy(EndpointAddress serverEndpointAddress)
            {
                return server;
            }
        }

        [Fact]
        public void SubscribesAgainUnderTheRetryIdAfterAFailedUnsubscribeAndSendsToARecipientOnlyWhenSubscribed()
        {
            var server = new UnreachableOnUnsubscribeServer();
            var communication = new ServerCommunicationTo(server);
            var message = new StateChange { PropertyName = "Ink", PropertyValue = "on" };
            MessageFaultCode fault;
            string response;

            // No subscription exists yet, so the send fails.
            Assert.False(communication.TrySendMessage("sip:host@localhost", message, MessageType.Annotation, out fault));
            Assert.True(communication.TrySubscribeView(out response));
            // The server throws, so TryUnSubscribe reports failure. The send that follows still
            // fails, so the subscription counts as ended on the client side anyway.
            Assert.False(communication.TryUnSubscribe());
            Assert.False(communication.TrySendMessage("sip:host@localhost", message, MessageType.Annotation, out fault));

            Assert.True(communication.TrySubscribeView(out response));
            // The second subscription uses the user id with a .retry1 suffix, because the earlier
            // unsubscribe failed.
            Assert.Equal(new[] { "sip:viewer@localhost", "sip:viewer@localhost.retry1" }, server.Subscribed);
            // This is cleanup only. Its result is ignored, because this server's unsubscribe
            // always throws.
            communication.TryUnSubscribe();
        }

        [Fact]
        public void RefusedHostSubscriptionStopsTheWalkAndCommunicationErrorsMoveItOn()
        {
            // The per-user settings file goes to a fresh folder (Mono reads it from XDG_CONFIG_HOME).
            string settings = Path.Combine(Path.GetTempPath(), "RemoteInkClient.Tests." + Guid.NewGuid().ToString("N"));
            // This is set before any settings read, so the per-user file lands in the folder that
            // the finally block deletes.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", settings);
            EndpointAddress standIn = ServerFinderUtil.GetEndpointAddress("localhost", StandInPort);
            try
            {
                using (new RemoteInkServerHost(StandInPort))
                {
                    // The cached server is the stand-in: it refuses the host, and the walk stops there.
                    Config.ServiceInfo = standIn.Uri.ToString();
                    var never = new CountingFinder(standIn);
                    var direct = new ServerCommunication("conference-1", "sip:host@localhost", null, new CacheFirstFinderFactory(never));

                    Assert.False(direct.TrySubscribeHost(true, new HostProperties()));
                    Assert.Equal(0, never.Calls);

                    // No ink service answers at the cached address (its listener takes the
                    // connection preamble and answers a byte that is no acknowledgement; Mono
                    // reports a refused connection as a bare SocketException): that communication
                    // error moves the walk on to the next finder, whose server refuses the host,
                    // and the walk stops again.
                    var listener = new TcpListener(IPAddress.Loopback, StandInPort + 1);
                    listener.Start();
                    // Accepts one connection and reads until no more data arrives within 200 ms.
                    // It then answers a single zero byte, shuts its sending side and waits up to
                    // one second before closing.
                    Task.Run(() =>
                    {
                        using (Socket socket = listener.AcceptSocket())
                        {
                            var preamble = new byte[1024];
                            do
                            {
                                socket.Receive(preamble);
                            }
                            while (socket.Poll(200000, SelectMode.SelectRead) && socket.Available > 0);
                            socket.Send(new byte[] { 0 });
                            socket.Shutdown(SocketShutdown.Send);
                            socket.Poll(1000000, SelectMode.SelectRead);
                        }
                    });
                    Config.ServiceInfo = ServerFinderUtil.GetEndpointAddress("localhost", StandInPort + 1).Uri.ToString();
                    var fallback = new CountingFinder(standIn);
                    never = new CountingFinder(standIn);
                    var walked = new ServerCommunication("conference-1", "sip:host@localhost", null, new CacheFirstFinderFactory(fallback, never));

                    Assert.False(walked.TrySubscribeHost(true, new HostProperties()));
                    Assert.Equal(1, fallback.Calls);
                    Assert.Equal(0, never.Calls);

                    // A refused subscription leaves nothing to send on.
                    MessageFaultCode fault;
                    Assert.False(walked.TrySendMessage(new StateChange { PropertyName = "Ink", PropertyValue = "on" }, MessageType.HostProperty, out fault));
                    // With no subscription, the send fails while fault stays None.
                    Assert.Equal(MessageFaultCode.None, fault);
                    listener.Stop();
                }
            }
            finally
            {
                // Deletes the settings folder recursively, including the file that Config wrote
                // during the test.
                Directory.Delete(settings, true);
            }
        }
    }
}
