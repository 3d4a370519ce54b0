using System;
using System.Threading;
using LorlaVan.Client.RemoteInkProxy;
using Microsoft.Lync.Model;
using Microsoft.Lync.Model.StandIn;
using Xunit;

namespace LorlaVan.Client.RemoteInkProxy.Tests
{
    public class ConversationMonitorTests
    {
        [Fact]
        public void SignsOutOnlyOnceTheLastConversationHasClosed()
        {
            TestEnvironment.Prepare();
            using (var client = new SyncLyncClient(ChatServer.Current.CreateClient()))
            {
                client.Initialize();
                client.SignIn("sip:carol@localhost");
                // The monitor is not stored; it acts through the client's events. The one-second
                // sleep gives an early sign-out time to show, so SignedIn there means the first
                // close alone did not end the session.
                new ConversationMonitor(client, 300);
                ISyncConversation first = new SyncConversation();
                client.AddConversation(ref first);
                ISyncConversation second = new SyncConversation();
                client.AddConversation(ref second);

                first.Dispose();
                Thread.Sleep(1000);
                Assert.Equal(ClientState.SignedIn, client.ClientState);

                second.Dispose();
                // Polls for up to ten seconds rather than sleeping a fixed time, because the
                // sign-out after the last close happens asynchronously.
                for (DateTime end = DateTime.UtcNow.AddSeconds(10); client.ClientState != ClientState.SignedOut && DateTime.UtcNow < end; )
                {
                    Thread.Sleep(50);
                }
                Assert.Equal(ClientState.SignedOut, client.ClientState);
            }
        }
    }
}
