using System;

namespace LorlaVan.Client.RemoteInkProxy
{
    /// <summary>
    /// Represents information sent with a ConversationEvent.
    /// </summary>
    public class ConversationEventArgs : EventArgs
    {
        /// <summary>
        /// Holds the number of conversations still open after the change. ConversationMonitor
        /// starts its sign-out countdown when this count is zero or less.
        /// </summary>
        private int _count;

        /// <summary>
        /// Gets the Count of open conversations.
        /// </summary>
        public int ConversationCount { get { return _count; } }

        /// <summary>
        /// Initializes a new instance of ConversationEventArgs.
        /// </summary>
        internal ConversationEventArgs(int count)
        {
            _count = count;
        }
    }
}
