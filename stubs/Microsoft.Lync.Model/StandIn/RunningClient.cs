// Part of the chat client SDK stand-in: the user's own running client, the one GetClient(false)
// gives. A caller (a test, or a host process) starts it signed in and can end it again.
namespace Microsoft.Lync.Model.StandIn
{
    public static class RunningClient
    {
        /// <summary>
        /// Starts a client on ChatServer.Current, signed in as userUri, and makes it the running
        /// client; one that was running is shut down first.
        /// </summary>
        public static LyncClient Start(string userUri)
        {
            Exit();
            LyncClient client = ChatServer.Current.CreateClient();
            client.EndInitialize(client.BeginInitialize(null, null));
            client.EndSignIn(client.BeginSignIn(userUri, userUri, null, null, null));
            LyncClient.Running = client;
            return client;
        }

        /// <summary>
        /// Shuts the running client down; GetClient(false) then throws ClientNotFoundException.
        /// </summary>
        public static void Exit()
        {
            LyncClient client = LyncClient.Running;
            LyncClient.Running = null;
            if (client != null && !client.IsShutDown)
            {
                client.EndShutdown(client.BeginShutdown(null, null));
            }
        }
    }
}
