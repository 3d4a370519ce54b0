/*
 * Writes log entries to the Windows event log under the source given at construction, mapping each
 * MessageSeverity to an EventLogEntryType. The three Write overloads build their text, then call
 * EventLog.WriteEntry with that source. If that write throws ArgumentException,
 * InvalidOperationException or Win32Exception, they write that exception's message and stack trace
 * to the "Application" source instead, with the same entry type, and the original text is dropped.
 * Any other exception from the first write is swallowed. The fallback write sits outside any try,
 * so an exception it raises reaches the caller.
 */
using System;
using System.Text;
using System.Diagnostics;
using System.ComponentModel;

namespace LorlaVan.Shared.Logging
{
    public class EventLogSystem : ILogSystem
    {
        public const string EVENTLOGNAME = "Remote Ink";

        /// <summary>
        /// Event source name used by every primary WriteEntry call; the constructor sets it once
        /// and nothing changes it afterwards.
        /// </summary>
        private string eventSource;

        public EventLogSystem(string source)
        {
            eventSource = source;
        }

        /// <summary>
        /// The event log has no debug level, so Debug and Informational both become Information.
        /// Error and Warning map to their namesakes, and any other value also falls back to
        /// Information.
        /// </summary>
        private EventLogEntryType LoglevelToEventType(MessageSeverity loglevel)
        {
            switch (loglevel)
            {
                case MessageSeverity.Debug:
                    return EventLogEntryType.Information;
                case MessageSeverity.Error:
                    return EventLogEntryType.Error;
                case MessageSeverity.Informational:
                    return EventLogEntryType.Information;
                case MessageSeverity.Warning:
                    return EventLogEntryType.Warning;
                default :
                    return EventLogEntryType.Information;
            }
        }

        /// <summary>
        /// The message text is written unchanged; a failed write logs the failure's own details
        /// rather than the message.
        /// </summary>
        public void Write(string message, MessageSeverity loglevel)
        {
            try
            {
                EventLog.WriteEntry(eventSource, message, LoglevelToEventType(loglevel));
            }
            catch (ArgumentException re)
            {
                string msg = re.Message + Environment.NewLine + re.StackTrace;
                EventLog.WriteEntry("Application", msg, LoglevelToEventType(loglevel));
            }
            catch (InvalidOperationException ie)
            {
                string msg = ie.Message + Environment.NewLine + ie.StackTrace;
                EventLog.WriteEntry("Application", msg, LoglevelToEventType(loglevel));
            }
            catch (Win32Exception we)
            {
                string msg = we.Message + Environment.NewLine + we.StackTrace;
                EventLog.WriteEntry("Application", msg, LoglevelToEventType(loglevel));
            }
            catch
            {
                // ignore all other exceptions
            }
        }

        /// <summary>
        /// A null exception writes nothing at all, to either source. The text holds the exception's
        /// message and stack trace and, when present, one level of inner exception.
        /// </summary>
        public void Write(System.Exception exception, MessageSeverity loglevel)
        {
            if (exception != null)
            {
                StringBuilder messageContent = new StringBuilder();

                messageContent.Append("Message: ");
                messageContent.AppendLine(exception.Message);
                messageContent.AppendLine("--Stack Trace--");
                messageContent.AppendLine(exception.StackTrace);

                // Only the direct InnerException is expanded; its own InnerException is not
                // included.
                if (exception.InnerException != null)
                {
                    messageContent.AppendLine("Inner Exception");
                    messageContent.AppendLine("");

                    messageContent.Append("Message: ");
                    messageContent.AppendLine(exception.InnerException.Message);
                    messageContent.AppendLine("--Stack Trace--");
                    messageContent.AppendLine(exception.InnerException.StackTrace);
                }

                try
                {
                    EventLog.WriteEntry(eventSource, messageContent.ToString(), LoglevelToEventType(loglevel));
                }
                catch (ArgumentException re)
                {
                    string msg = re.Message + Environment.NewLine + re.StackTrace;
                    EventLog.WriteEntry("Application", msg, LoglevelToEventType(loglevel));
                }
                catch (InvalidOperationException ie)
                {
                    string msg = ie.Message + Environment.NewLine + ie.StackTrace;
                    EventLog.WriteEntry("Application", msg, LoglevelToEventType(loglevel));
                }
                catch (Win32Exception we)
                {
                    string msg = we.Message + Environment.NewLine + we.StackTrace;
                    EventLog.WriteEntry("Application", msg, LoglevelToEventType(loglevel));
                }
                catch
                {
                    // ignore all other exceptions
                }


            }
        }

        /// <summary>
        /// Unlike the exception-only overload, this one always writes an entry. When exception is
        /// null the entry is just the message.
        /// </summary>
        public void Write(string message, System.Exception exception, MessageSeverity loglevel)
        {
            StringBuilder messageContent = new StringBuilder();
            
            // No separator follows the caller's text, so the exception block comes directly after
            // it. For example, the unhandled-exception handler passes "Unhandled Exception\n", and
            // "Message: ..." starts on the next line only because that text ends with a newline.
            messageContent.Append(message);

            if (exception != null)
            {
                messageContent.Append("Message: ");
                messageContent.AppendLine(exception.Message);
                messageContent.AppendLine("--Stack Trace--");
                messageContent.AppendLine(exception.StackTrace);

                if (exception.InnerException != null)
                {
                    messageContent.AppendLine("Inner Exception");
                    messageContent.AppendLine("");

                    messageContent.Append("Message: ");
                    messageContent.AppendLine(exception.InnerException.Message);
                    messageContent.AppendLine("--Stack Trace--");
                    messageContent.AppendLine(exception.InnerException.StackTrace);
                }

            }

            try
            {
                EventLog.WriteEntry(eventSource, messageContent.ToString(), LoglevelToEventType(loglevel));
            }
            catch (ArgumentException re)
            {
                string msg = re.Message + Environment.NewLine + re.StackTrace;
                EventLog.WriteEntry("Application", msg, LoglevelToEventType(loglevel));
            }
            catch (InvalidOperationException ie)
            {
                string msg = ie.Message + Environment.NewLine + ie.StackTrace;
                EventLog.WriteEntry("Application", msg, LoglevelToEventType(loglevel));
            }
            catch (Win32Exception we)
            {
                string msg = we.Message + Environment.NewLine + we.StackTrace;
                EventLog.WriteEntry("Application", msg, LoglevelToEventType(loglevel));
            }
            catch
            {
                // ignore all other exceptions
            }
        }
    }
}
