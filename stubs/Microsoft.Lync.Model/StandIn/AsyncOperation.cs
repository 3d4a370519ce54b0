// Part of the chat client SDK stand-in: the IAsyncResult of a Begin call. Completion runs the
// caller's callback on the client's event queue; End waits for it and throws the failure.
using System;
using System.Threading;

namespace Microsoft.Lync.Model.StandIn
{
    internal class AsyncOperation : IAsyncResult
    {
        private readonly ManualResetEvent _done = new ManualResetEvent(false);
        private readonly AsyncCallback _callback;
        private readonly EventQueue _queue;
        private Exception _failure;
        private int _completed;

        public AsyncOperation(EventQueue queue, AsyncCallback callback, object state)
        {
            _queue = queue;
            _callback = callback;
            AsyncState = state;
        }

        public object AsyncState { get; private set; }

        public WaitHandle AsyncWaitHandle { get { return _done; } }

        public bool CompletedSynchronously { get { return false; } }

        public bool IsCompleted { get { return _done.WaitOne(0); } }

        /// <summary>
        /// Only the first completion counts; returns whether this call completed the operation.
        /// </summary>
        public bool Complete(Exception failure)
        {
            if (Interlocked.Exchange(ref _completed, 1) != 0)
            {
                return false;
            }

            _queue.Post(() =>
            {
                _failure = failure;
                _done.Set();
                if (_callback != null)
                {
                    _callback(this);
                }
            });
            return true;
        }

        public static void End(IAsyncResult result)
        {
            AsyncOperation operation = result as AsyncOperation;
            if (operation == null)
            {
                throw new ArgumentException("The result was not returned by this client.", "result");
            }

            operation._done.WaitOne();
            if (operation._failure != null)
            {
                throw operation._failure;
            }
        }
    }
}
