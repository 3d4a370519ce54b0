// Part of the chat client SDK stand-in: the event thread of one client. Events and completions are
// raised one after the other, in the order they were posted, on a pool thread, never on the
// caller's thread and never under the server lock.
using System;
using System.Collections.Generic;
using System.Threading;

namespace Microsoft.Lync.Model.StandIn
{
    internal class EventQueue
    {
        private readonly Queue<KeyValuePair<DateTime, Action>> _items = new Queue<KeyValuePair<DateTime, Action>>();
        private bool _running;

        /// <summary>
        /// A delay holds back this item and every item posted after it, so the order stays as
        /// posted.
        /// </summary>
        public void Post(Action action, int delayMilliseconds = 0)
        {
            lock (_items)
            {
                _items.Enqueue(new KeyValuePair<DateTime, Action>(DateTime.UtcNow.AddMilliseconds(delayMilliseconds), action));
                if (!_running)
                {
                    _running = true;
                    ThreadPool.QueueUserWorkItem(state => Drain());
                }
            }
        }

        private void Drain()
        {
            while (true)
            {
                KeyValuePair<DateTime, Action> item;
                lock (_items)
                {
                    if (_items.Count == 0)
                    {
                        _running = false;
                        return;
                    }
                    item = _items.Dequeue();
                }

                TimeSpan wait = item.Key - DateTime.UtcNow;
                if (wait > TimeSpan.Zero)
                {
                    Thread.Sleep(wait);
                }

                try
                {
                    item.Value();
                }
                catch (Exception)
                {
                    // A failing handler must not stop the events after it.
                }
            }
        }
    }
}
