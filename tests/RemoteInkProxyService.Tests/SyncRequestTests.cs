/*
 * Exercises the synchronous wrappers around begin/end-style calls: a request that waits for its
 * callback under a timeout, a conversation request that waits for a conversation to be added, and
 * the client wrapper's sign-out reporting. The first two tests pass begin delegates that return
 * null, so the outcome depends only on whether they invoke the callback and on what the end
 * delegate does.
 */
using System;
using System.Reflection;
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
            // The begin delegate never invokes the callback, so Run can only return once the 100
            // ms timeout runs out, and the test expects that to surface as TimeoutException.
            var request = new SyncAsyncRequest((callback, state) => null, ar => { }, TimeSpan.FromMilliseconds(100));

            Assert.Throws<TimeoutException>(() => request.Run());
        }

        [Fact]
        public void RethrowsWhatTheEndCallThrewOnTheCallbackThread()
        {
            var request = new SyncAsyncRequest((callback, state) =>
                {
                    // The callback runs on a thread-pool thread, so the end delegate throws off
                    // the calling thread; the assertion below expects Run to rethrow that
                    // exception with its message intact.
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
            // Each begin call is ended at once, so the client is initialized and signed in before
            // the request is built.
            client.EndInitialize(client.BeginInitialize(null, null));
            client.EndSignIn(client.BeginSignIn("sip:dave@localhost", null, null, null, null));
            var added = new ManualResetEvent(false);
            var request = new ConversationRequest(client, () =>
                {
                    // The handler is attached before AddConversation so the event cannot be
                    // missed, and the action blocks until it fires, so the conversation is already
                    // added when the action returns within the request's 2 second timeout.
                    client.ConversationManager.ConversationAdded += (sender, e) => added.Set();
                    var conversation = client.ConversationManager.AddConversation();
                    Assert.True(added.WaitOne(TimeSpan.FromSeconds(5)));
                    return conversation;
                }, TimeSpan.FromSeconds(2));

            request.Run();

            Assert.NotNull(request.Conversation);
        }

        [Fact]
        public void SignOutPassingThroughSigningOutIsNotReportedAsForced()
        {
            TestEnvironment.Prepare();
            LyncClient lync = ChatServer.Current.CreateClient();
            SyncLyncClient client = null;
            // The chat client reports SignedIn to SigningOut before SigningOut to SignedOut; the
            // stand-in raises only the second, so the first is handed to the wrapper just before it.
            lync.StateChanged += (sender, e) =>
            {
                if (e.NewState == ClientState.SignedOut)
                {
                    // The event args have no public constructor, so reflection builds the SignedIn
                    // to SigningOut step and passes it with the real sender to the wrapper's
                    // private StateChanged handler.
                    var step = Activator.CreateInstance(typeof(ClientStateChangedEventArgs), BindingFlags.NonPublic | BindingFlags.Instance,
                        null, new object[] { ClientState.SignedIn, ClientState.SigningOut }, null);
                    typeof(SyncLyncClient).GetMethod("StateChanged", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(client, new[] { sender, step });
                }
            };
            // The lambda above captures this variable, so assigning it here lets the handler reach
            // the wrapper once sign-out begins.
            using (client = new SyncLyncClient(lync))
            {
                client.Initialize();
                client.SignIn("sip:erin@localhost");
                bool forced = false;
                client.ForcedSignOut += (sender, e) => forced = true;

                // With the SigningOut step delivered first, the change to SignedOut must count as
                // an ordinary sign-out, leaving ForcedSignOut unraised.
                client.SignOut();

                Assert.Equal(ClientState.SignedOut, client.ClientState);
                Assert.False(forced);
            }
        }
    }
}
