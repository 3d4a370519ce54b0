// Stand-in for the chat client SDK (Microsoft.Lync.Model.Extensibility): the conversation windows.
// The stand-in client draws no windows, so a window's Handle is IntPtr.Zero and it is never full
// screen.
using System;
using Microsoft.Lync.Model.Conversation;

namespace Microsoft.Lync.Model.Extensibility
{
    public class Automation
    {
        internal Automation()
        {
        }

        public ConversationWindow GetConversationWindow(Conversation.Conversation conversation)
        {
            return conversation.Window;
        }
    }

    public class ConversationWindow
    {
        internal ConversationWindow()
        {
        }

        public IntPtr Handle { get; }

        public bool IsFullScreen { get; }
    }
}
