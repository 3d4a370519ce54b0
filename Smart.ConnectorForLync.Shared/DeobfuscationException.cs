namespace Smart.ConnectorForLync.Shared
{
    using System;

    public class DeobfuscationException : Exception
    {
        public DeobfuscationException()
        {
        }

        public DeobfuscationException(string message)
            : base(message)
        {
        }

        public DeobfuscationException(string message, Exception inner)
            : base(message, inner)
        {
        }
    }
}
