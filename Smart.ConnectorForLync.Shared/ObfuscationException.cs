namespace Smart.ConnectorForLync.Shared
{
    using System;

    public class ObfuscationException : Exception
    {
        public ObfuscationException()
        {
        }

        public ObfuscationException(string message)
            : base(message)
        {
        }

        public ObfuscationException(string message, Exception inner)
            : base(message, inner)
        {
        }
    }
}
