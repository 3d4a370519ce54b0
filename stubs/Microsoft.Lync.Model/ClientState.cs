// Stand-in for the chat client SDK (Microsoft.Lync.Model): client states.
namespace Microsoft.Lync.Model
{
    public enum ClientState
    {
        Uninitialized,
        SignedOut,
        SigningIn,
        SignedIn,
        SigningOut
    }
}
