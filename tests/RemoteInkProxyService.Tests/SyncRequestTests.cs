using System;
using System.Threading;
using LorlaVan.Client.RemoteInkProxy;
using Microsoft.Lync.Model;
using Microsoft.Lync.Model.StandIn;
using Xunit;

namespace LorlaVan.Client.RemoteInkProxy.Tests
{
    public class SyncRequestTests
    {
        [Fact]
        public void TimesOutWhenTheCallbackNeverComes()
        {
            var request = new SyncAsyncRequest((callback, state) => null, ar => { }, TimeSpan.FromMilliseconds(100));

            Assert.Throws<TimeoutException>(() => request.Run());
        }

        [Fact]
        public void RethrowsWhatTheEndCallThrewOnTheCallbackThread()
        {
            var request = new SyncAsyncRequest((callback, state) =>
                {
                    ThreadPool.QueueUserWorkItem(s => callback(null));
                    return null;
                },
                ar => { throw new InvalidOperationException("end failed"); },
                TimeSpan.FromSeconds(10));

            Assert.Equal("end failed", Assert.Throws<InvalidOperationException>(() => request.Run()).Message);
        }

        [Fact]
        public void ConversationRequestEndsWhenTheConversationIsAddedDuringTheAction()
        {
            LyncClient client = ChatServer.Current.CreateClient();
            client.EndInitialize(client.BeginInitialize(null, null));
            client.EndSignIn(client.BeginSignIn("sip:dave@localhost", null, null, null, null));
            var added = new ManualResetEvent(false);
            var request = new ConversationRequest(client, () =>
                {
                    client.ConversationManager.ConversationAdded += (sender, e) => added.Set();
                    var conversation = client.ConversationManager.AddConversation();
                    Assert.True(added.WaitOne(TimeSpan.FromSeconds(5)));
                    return conversation;
                }, TimeSpan.FromSeconds(2));

            request.Run();

            Assert.NotNull(request.Conversation);
        }
    }
}
