using System;
using System.Net.Sockets;
using System.ServiceModel;
using System.Threading;
using LorlaVan.Client.RemoteInkProxy;
using Microsoft.Lync.Model.StandIn;
using Smart.ConnectorForLync.Shared;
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
            _service.IsBackground = true;
            _service.Start();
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
            _proxy = ServiceChannel.OpenProxy(_callback);
        }

        private void Initialize()
        {
            _proxy.Initialize("conference-1", User, ClientType.Standalone, ChatServer.InkBotUri);
        }

        [Fact]
        public void InitializeSignsTheSideBySideClientInAndRejectsEmptyArguments()
        {
            ChatServer.Current.SignOut(User);

            Initialize();

            Assert.True(ChatServer.Current.IsSignedIn(User));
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

            Assert.Equal(CommunicationState.Opened, ((ICommunicationObject)_proxy).State);
            Assert.Throws<FaultException<InvalidStateFault>>(() => _proxy.SendMessage("ink"));
        }

        [Fact]
        public void ForcedSignOutReachesTheClientCallback()
        {
            Initialize();

            ChatServer.Current.SignOut(User);

            Assert.True(_callback.ForcedSignOut.Wait(TimeSpan.FromSeconds(10)));
        }
    }
}
