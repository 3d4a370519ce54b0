using System;
using System.ServiceModel;
using LorlaVan.Client.RemoteInkProxy;
using Microsoft.Lync.Model.StandIn;
using Ninject;
using Ninject.Extensions.Wcf;
using Ninject.Extensions.Wcf.SelfHost;
using Ninject.Web.Common.SelfHost;
using Smart.ConnectorForLync.Shared;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace LorlaVan.Client.RemoteInkProxy.Tests
{
    /// <summary>
    /// The hosts as RemoteInkProxyService.StartService composes them, open for the whole class.
    /// </summary>
    public class RunningProxy : IDisposable
    {
        private readonly NinjectSelfHostBootstrapper _bootstrapper;

        public RunningProxy()
        {
            TestEnvironment.Prepare();
            _bootstrapper = new NinjectSelfHostBootstrapper(() =>
                {
                    var kernel = new StandardKernel();
                    kernel.Load(new RemoteInkProxyNinjectModule());
                    kernel.Get<ConversationMonitor>();
                    return kernel;
                },
                NinjectWcfConfiguration.Create<LyncRemoteInkProxy, NinjectServiceSelfHostFactory>(),
                NinjectWcfConfiguration.Create<ShutdownService, NinjectServiceSelfHostFactory>());
            _bootstrapper.Start();
        }

        public void Dispose()
        {
            _bootstrapper.Dispose();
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
