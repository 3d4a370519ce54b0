/*
 * Carries one queued log request: its text, exception and severity, plus a Type that tells
 * Logger.ProcessMessage which ILogSystem.Write overload to call. Each constructor sets Type to
 * match the fields it fills. The private setters keep all four values fixed after construction.
 */
using System;

namespace LorlaVan.Shared.Logging
{
    public class QueueMessage
    {
        /// <summary>
        /// MessageOnly leaves ExceptionObject null and ExceptionOnly leaves Message null.
        /// MessageAndException sets both, though either can still be null if the caller passed
        /// null.
        /// </summary>
        public enum QueueType
        {
            MessageOnly,
            ExceptionOnly,
            MessageAndException
        }

        private QueueType messagetype;
        public QueueType Type
        {
            get
            {
                return messagetype;
            }
            private set
            {
                messagetype = value;
            }
        }

        private MessageSeverity loglevel;
        private String message;
        private Exception messageexception;

        public String Message
        {
            get
            {
                return message;
            }
            private set
            {
                message = value;
            }
        }
        public Exception ExceptionObject
        {
            get
            {
                return messageexception;
            }
            private set
            {
                messageexception = value;
            }
        }
        /// <summary>
        /// Stored exactly as given; the threshold check happens in Logger before construction, not
        /// here.
        /// </summary>
        public MessageSeverity Severity
        {
            get
            {
                return loglevel;
            }
            private set
            {
                loglevel = value;
            }
        }

        /// <summary>
        /// Used by both string-only Logger.Log overloads; the exception stays null.
        /// </summary>
        public QueueMessage(String message, MessageSeverity MessageLogLevel)
        {
            this.Message = message;
            this.Severity = MessageLogLevel;
            this.Type = QueueType.MessageOnly;
        }

        /// <summary>
        /// This sets only the exception. Message stays null, which the default branch of
        /// ProcessMessage would pass on.
        /// </summary>
        public QueueMessage(Exception MessageException, MessageSeverity MessageLogLevel)
        {
            this.ExceptionObject = MessageException;
            this.Severity = MessageLogLevel;
            this.Type = QueueType.ExceptionOnly;
        }

        /// <summary>
        /// This writes the message field directly, which has the same effect as setting
        /// Message.
        /// </summary>
        public QueueMessage(string message, Exception MessageException, MessageSeverity MessageLogLevel)
        {
            this.message = message;
            this.ExceptionObject = MessageException;
            this.Severity = MessageLogLevel;
            this.Type = QueueType.MessageAndException;
        }
    }
}
