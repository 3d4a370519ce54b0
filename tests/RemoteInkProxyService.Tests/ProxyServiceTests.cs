using System;
using System.Linq;
using System.Net.Sockets;
using System.ServiceModel;
using System.Threading;
using LorlaVan.Client.RemoteInkProxy;
using Microsoft.Lync.Model;
using Microsoft.Lync.Model.Conversation;
using Microsoft.Lync.Model.StandIn;
using Smart.ConnectorForLync.Shared;
using Smart.ConnectorForLync.Shared.Model;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace LorlaVan.Client.RemoteInkProxy.Tests
{
    /// <summary>
    /// The proxy service as Program starts it (StartService, which blocks, on its own thread), open
    /// for the whole class. Ending it through IShutdown must let StartService return.
    /// </summary>
    public class RunningProxy : IDisposable
    {
        private readonly Thread _service = new Thread(() => new RemoteInkProxyService().StartService());

        public RunningProxy()
        {
            TestEnvironment.Prepare();
            // As a background thread, a service that never returns does not keep the test process
            // alive.
            _service.IsBackground = true;
            _service.Start();
            // Polls every 200 ms for up to 20 seconds, opening and aborting a throwaway channel to
            // show the listener is up. Once the deadline passes, the exception filter stops
            // matching and the last exception escapes the constructor.
            for (DateTime end = DateTime.UtcNow.AddSeconds(20); ; Thread.Sleep(200))
            {
                try
                {
                    var channel = (ICommunicationObject)ServiceChannel.OpenProxy(new ServiceChannel.Callback());
                    channel.Open();
                    channel.Abort();
                    return;
                }
                catch (Exception e) when ((e is CommunicationException || e is SocketException) && DateTime.UtcNow < end)
                {
                }
            }
        }

        public void Dispose()
        {
            ServiceChannel.OpenShutdown().Shutdown();
            // If Join times out after 20 seconds, the fixture's disposal fails.
            if (!_service.Join(TimeSpan.FromSeconds(20)))
            {
                throw new TimeoutException("StartService did not return after IShutdown.Shutdown");
            }
        }
    }

    public class ProxyServiceTests : IClassFixture<RunningProxy>
    {
        private const string User = "sip:alice@localhost";

        private readonly ServiceChannel.Callback _callback = new ServiceChannel.Callback();
        private readonly IRemoteInkProxy _proxy;

        public ProxyServiceTests(RunningProxy proxy)
        {
            // xUnit builds a new instance for each test, so each test gets a new channel and
            // callback. The fixture parameter only ensures that the service is running.
            _proxy = ServiceChannel.OpenProxy(_callback);
        }

        private void Initialize()
        {
            _proxy.Initialize("conference-1", User, ClientType.Standalone, ChatServer.InkBotUri);
        }

        [Fact]
        public void InitializeSignsTheSideBySideClientInAndRejectsEmptyArguments()
        {
            // Signing out first means the sign-in checked afterwards can only have come from
            // Initialize.
            ChatServer.Current.SignOut(User);

            Initialize();

            Assert.True(ChatServer.Current.IsSignedIn(User));
            // A whitespace-only conference id counts as empty.
            Assert.Throws<FaultException<IllegalArgumentFault>>(() => _proxy.Initialize(" ", User, ClientType.Standalone, ChatServer.InkBotUri));
        }

        [Fact]
        public void InitializeGivesCredentialFaultWhenTheServerAsksForCredentials()
        {
            ChatServer.Current.SignOut(User);
            ChatServer.Current.AskForCredentialsAtNextSignIn(User);

            Assert.Throws<FaultException<CredentialFault>>(() => Initialize());
            Assert.False(ChatServer.Current.IsSignedIn(User));
        }

        [Fact]
        public void SubscribeIsRefusedByTheInkBotForHostAndViewer()
        {
            Initialize();

            Assert.Throws<FaultException<LicenseNotAvailableFault>>(() => _proxy.Subscribe(RequesterType.Host, true));
            Assert.Throws<FaultException<InkConferenceNotFoundFault>>(() => _proxy.Subscribe(RequesterType.Viewer, true));
        }

        [Fact]
        public void SendMessageBeforeSubscribingGivesInvalidStateFault()
        {
            Initialize();

            Assert.Throws<FaultException<InvalidStateFault>>(() => _proxy.SendMessage("ink"));
        }

        [Fact]
        public void UnsubscribeWithoutConferenceKeepsTheSessionOpen()
        {
            Initialize();

            _proxy.Unsubscribe();

            // The channel stays open after Unsubscribe, but sending still needs a subscription.
            Assert.Equal(CommunicationState.Opened, ((ICommunicationObject)_proxy).State);
            Assert.Throws<FaultException<InvalidStateFault>>(() => _proxy.SendMessage("ink"));
        }

        [Fact]
        public void ForcedSignOutReachesTheClientCallback()
        {
            Initialize();

            ChatServer.Current.SignOut(User);

            // The callback sets this event on a WCF thread, so the test thread can block on it for
            // up to 10 seconds.
            Assert.True(_callback.ForcedSignOut.Wait(TimeSpan.FromSeconds(10)));
        }

        [Fact]
        public void SubscribingAgainOrEndingTheSessionLeavesTheEarlierInkConference()
        {
            const string Bot = "sip:testbot@localhost";
            LyncClient bot = ChatServer.Current.CreateClient();
            bot.EndInitialize(bot.BeginInitialize(null, null));
            bot.EndSignIn(bot.BeginSignIn(Bot, null, null, null, null));
            int conferences = 0;
            // An ink bot that has a conference for each viewer request, a new one each time.
            bot.ConversationManager.ConversationAdded += (sender, e) =>
            {
                var conversation = new SyncConversation();
                conversation.MessageReceived += (uri, text) =>
                {
                    if (text != "toast")
                    {
                        string reply = new InkbotResponse("sip:ink-" + Interlocked.Increment(ref conferences) + "@localhost", 6001).Serialize();
                        // The reply is sent from the thread pool rather than from inside the
                        // MessageReceived handler.
                        ThreadPool.QueueUserWorkItem(state => conversation.SendMessage(reply));
                    }
                };
                conversation.Initialize(e.Conversation, bot);
            };
            // Counts the in-process client's conversations that carry a conferencing URI.
            Func<int> joined = () => LyncClient.GetClient(true).ConversationManager.Conversations.Count(c => c.Properties.ContainsKey(ConversationProperty.ConferencingUri));
            _proxy.Initialize("conference-1", User, ClientType.Standalone, Bot);

            _proxy.Subscribe(RequesterType.Viewer, true);
            _proxy.Subscribe(RequesterType.Viewer, true);

            // The two viewer subscriptions got different conferences, yet only one is joined, so
            // the second subscription left the first conference.
            Assert.Equal(1, joined());
            ((ICommunicationObject)_proxy).Abort();
            for (DateTime end = DateTime.UtcNow.AddSeconds(10); joined() != 0 && DateTime.UtcNow < end; )
            {
                Thread.Sleep(50);
            }
            Assert.Equal(0, joined());
        }
    }
}
