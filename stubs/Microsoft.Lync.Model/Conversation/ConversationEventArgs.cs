// Stand-in for the chat client SDK (Microsoft.Lync.Model.Conversation): arguments of the
// conversation events.
using System;

namespace Microsoft.Lync.Model.Conversation
{
    public class ConversationManagerEventArgs : EventArgs
    {
        internal ConversationManagerEventArgs(Conversation conversation)
        {
            Conversation = conversation;
        }

        public Conversation Conversation { get; private set; }
    }

    public class ConversationStateChangedEventArgs : EventArgs
    {
        internal ConversationStateChangedEventArgs(ConversationState newState)
        {
            NewState = newState;
        }

        /// <summary>
        /// Only the new state is kept here, while the SDK's arguments also give the old state.
        /// </summary>
        public ConversationState NewState { get; private set; }
    }

    public class ParticipantCollectionChangedEventArgs : EventArgs
    {
        internal ParticipantCollectionChangedEventArgs(Participant participant)
        {
            Participant = participant;
        }

        public Participant Participant { get; private set; }
    }

    public class MessageSentEventArgs : EventArgs
    {
        internal MessageSentEventArgs(string text)
        {
            Text = text;
        }

        public string Text { get; private set; }
    }
}
