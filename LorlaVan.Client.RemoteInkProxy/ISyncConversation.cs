/*
 * Contract for a disposable Lync conversation wrapper: Initialize receives the conversation and
 * client, the methods add participants and send text, and events report received messages and new
 * participants.
 */
using Microsoft.Lync.Model.Conversation;
using System;

namespace LorlaVan.Client.RemoteInkProxy
{
    public interface ISyncConversation : IDisposable  
    {
        #region Public events

        event OnMessageReceived MessageReceived;

        event OnParticipantAdded ParticipantAdded;

        #endregion

        #region Public methods

        void Initialize(Conversation conversation, Microsoft.Lync.Model.LyncClient lyncClient);
        void AddParticipant(string participantUri);
        void SendMessage(string message);

        #endregion
    }
}
