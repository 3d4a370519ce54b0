/*
 * Defines the severity levels, ordered from Error (lowest value) to Debug, and the three write
 * operations a log back end must provide.
 */
using System;
namespace LorlaVan.Shared.Logging
{
    public enum MessageSeverity
    {
        Error,
        Warning,
        Informational,
        Debug
    }

    public interface ILogSystem
    {
        void Write(string message, MessageSeverity loglevel);

        void Write(Exception exception, MessageSeverity loglevel);

        void Write(string message, Exception exception, MessageSeverity loglevel);
    }
}
