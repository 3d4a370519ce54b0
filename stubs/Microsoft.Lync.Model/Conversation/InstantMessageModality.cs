// Stand-in for the chat client SDK (Microsoft.Lync.Model.Conversation): instant messages. Only the
// user's own modality (the conversation's) sends, and only while the conversation is Active;
// InstantMessageReceived is raised on the sending participant's modality at the other members.
using System;
using System.Collections.Generic;
using Microsoft.Lync.Model.StandIn;

namespace Microsoft.Lync.Model.Conversation
{
    public partial class InstantMessageModality : Modality
    {
        internal InstantMessageModality(Participant participant)
            : base(participant)
        {
        }

        public event EventHandler<MessageSentEventArgs> InstantMessageReceived;

        public bool CanInvoke(ModalityAction action)
        {
            return action == ModalityAction.SendInstantMessage && Participant.IsSelf &&
                Participant.Conversation.State == ConversationState.Active;
        }

        public IAsyncResult BeginSendMessage(IDictionary<InstantMessageContentType, string> textMessage, AsyncCallback modalityCallback, object state)
        {
            Conversation conversation = Participant.Conversation;
            var operation = new AsyncOperation(conversation.Client.Queue, modalityCallback, state);
            string text;
            // Only the plain-text entry is sent. Other content types the SDK accepts, such as
            // HTML, are dropped, and a dictionary without plain text throws here.
            if (textMessage == null || !textMessage.TryGetValue(InstantMessageContentType.PlainText, out text))
            {
                throw new ArgumentException("No plain text to send.", "textMessage");
            }

            lock (conversation.Client.Server.Sync)
            {
                if (!CanInvoke(ModalityAction.SendInstantMessage))
                {
                    operation.Complete(new LyncClientException("The message cannot be sent now."));
                    return operation;
                }
                conversation.Session.Send(conversation, text);
            }
            operation.Complete(null);
            return operation;
        }

        public void EndSendMessage(IAsyncResult asyncResult)
        {
            AsyncOperation.End(asyncResult);
        }

        internal void RaiseReceived(string text)
        {
            var handler = InstantMessageReceived;
            if (handler != null)
            {
                handler(this, new MessageSentEventArgs(text));
            }
        }
    }
}
