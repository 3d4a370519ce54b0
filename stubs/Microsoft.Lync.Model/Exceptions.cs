// Stand-in for the chat client SDK (Microsoft.Lync.Model): the exceptions the client raises.
using System;

namespace Microsoft.Lync.Model
{
    public class LyncClientException : Exception
    {
        public LyncClientException(string message)
            : base(message)
        {
        }
    }

    /// <summary>
    /// Raised when no client is there to talk to.
    /// </summary>
    public class ClientNotFoundException : LyncClientException
    {
        public ClientNotFoundException(string message)
            : base(message)
        {
        }
    }

    /// <summary>
    /// Raised by Initialize on a client that has been initialized already.
    /// </summary>
    public class AlreadyInitializedException : LyncClientException
    {
        public AlreadyInitializedException(string message)
            : base(message)
        {
        }
    }
}
