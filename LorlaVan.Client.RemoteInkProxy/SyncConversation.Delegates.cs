/*
 * Delegates for received messages (source URI and text), added participants (their URI), and a
 * parameterless call that returns a Conversation.
 */
using Microsoft.Lync.Model.Conversation;

namespace LorlaVan.Client.RemoteInkProxy
{
    public delegate void OnMessageReceived(string sourceUri, string message);
    public delegate void OnParticipantAdded(string participantUri);

    //==============================================================================================
    internal delegate Conversation ConversationAction();
}
