/*
 * Lets exactly one caller, across threads, see true. Reading CheckAndSetFirstCall consumes the
 * shot.
 */
namespace Smart.ConnectorForLync.Shared
{
    using System.Threading;

    public class ThreadSafeSingleShotGuard
    {
        private int _state = NOTCALLED;

        private static int NOTCALLED = 0;

        private static int CALLED = 1;

        public bool CheckAndSetFirstCall
        {
            get
            {
                // Exchange atomically stores CALLED and returns the prior value. Only the first
                // reader sees NOTCALLED, so later reads return false.
                return Interlocked.Exchange(ref this._state, CALLED) == NOTCALLED;
            }
        }
    }
}
