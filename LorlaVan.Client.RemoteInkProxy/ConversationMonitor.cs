using System;
using System.Timers;
using Smart.ConnectorForLync.Shared;
using LorlaVan.Shared.Logging;

namespace LorlaVan.Client.RemoteInkProxy
{
    /// <summary>
    /// Signs the client out once no conversation has been open for the whole timeout, and cancels
    /// that countdown as soon as a new conversation appears.
    /// </summary>
    public class ConversationMonitor
    {
        /// <summary>
        /// The timeout for how long to leave the LyncClient logged in after the last conversation closes
        /// </summary>
        private const double _timeout = 60000.0;

        private ISyncLyncClient _client;
        private Timer _timer;

        internal Timer Timer { get { return _timer; } }

        /// <summary>
        /// The timeout is in milliseconds, so the default of 60000 keeps the client signed in for
        /// one minute after the last conversation closes.
        /// </summary>
        public ConversationMonitor(ISyncLyncClient client, double timeout = _timeout)
        {
            _client = client;
            _client.ConversationAdded += new EventHandler<ConversationEventArgs>(ConversationAdded);
            _client.ConversationRemoved += new EventHandler<ConversationEventArgs>(ConversationRemoved);

            _timer = new Timer(timeout);
            // With AutoReset off, the timer fires once per Start, so SignOut runs at most once per
            // idle period rather than every minute.
            _timer.AutoReset = false;
            _timer.Elapsed += new ElapsedEventHandler(TimerEvent);
        }

        /// <summary>
        /// Event handler for ConversationAdded events
        /// </summary>
        private void ConversationAdded(object sender, ConversationEventArgs e)
        {
            // Stop does nothing on an idle timer, so a new conversation can arrive at any time
            // without a check.
            _timer.Stop();
        }

        /// <summary>
        /// Event handler for ConversationRemoved events.
        /// Starts the timer when the conversation count is zero.
        /// </summary>
        private void ConversationRemoved(object sender, ConversationEventArgs e)
        {
            // The check uses less than or equal, so a count that has gone below zero still starts
            // the countdown.
            if (e.ConversationCount <= 0)
            {
                _timer.Start();
            }
        }

        /// <summary>
        /// Event handler for Timer.Elapsed events
        /// </summary>
        private void TimerEvent(object sender, ElapsedEventArgs e)
        {
            try
            {
                // This runs on a thread pool thread from the timer, so an exception is caught and
                // logged here instead of escaping the timer.
                _client.SignOut();
            }
            catch (Exception ex)
            {
                Logger.Instance.Log("Failed to SignOut with all conversations closed", ex, MessageSeverity.Error);
            }
        }
    }
}
