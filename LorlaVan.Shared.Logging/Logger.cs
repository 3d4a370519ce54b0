/*
 * Queues log requests in a process-wide singleton and hands them to an ILogSystem from a timer
 * thread. Log calls filter by severity against a threshold and enqueue a QueueMessage. Each timer
 * tick drains the queue through ProcessMessage, which picks the ILogSystem overload from the
 * message type. The timer starts in the constructor, but nothing is written until Init supplies a
 * back end, so earlier messages wait in the queue. FlushLog drains on the caller's thread and sets
 * isFlushing so that a concurrent timer drain stops early; TryDequeue hands each message to only
 * one of the two drains.
 */
using System;
using System.Collections.Concurrent;
using System.Timers;

namespace LorlaVan.Shared.Logging
{
    public class Logger
    {
        #region Member Variables
        private const MessageSeverity DEFAULT_MESSAGE_SEVERITY = MessageSeverity.Debug;

        /// <summary>
        /// volatile so the double-checked read in Instance sees a fully constructed Logger.
        /// </summary>
        private static volatile Logger instance;
        private static object syncRoot = new Object();

        private ConcurrentQueue<QueueMessage> messagequeue;

        private Timer eventTimer;
        private double timerInterval = 1000;

        private ILogSystem internalLogger;
        /// <summary>
        /// A message passes when its severity value is at or below this. MessageSeverity runs
        /// Error=0, Warning=1, Informational=2, Debug=3, so the default of Debug lets everything
        /// through.
        /// </summary>
        private MessageSeverity LoggingThreshold;
        private bool isFlushing;

        #endregion

        #region Construct/Init/Destruct
        private Logger()
        {
            LoggingThreshold = MessageSeverity.Debug;
            messagequeue = new ConcurrentQueue<QueueMessage>();
            InitializeTimer();
        }

        /// <summary>
        /// Throws on a null back end before changing any state. This overload also registers the
        /// unhandled-exception hook; the interval overload below does not.
        /// </summary>
        public void Init(MessageSeverity loggingThreshold, ILogSystem internalLogger)
        {
            if (internalLogger == null)
            {
                throw new NullReferenceException("Logger is not Set. You must specifiy a valid Logger when calling Init.");
            }

            this.LoggingThreshold = loggingThreshold;
            this.internalLogger = internalLogger;

            UnhandledExceptionLogger.Init();
        }

        public void Init(MessageSeverity loggingThreshold, ILogSystem internalLogger, Int32 interval)
        {
            if (internalLogger == null)
            {
                throw new NullReferenceException("Logger is not Set. You must specifiy a valid Logger when calling Init.");
            }

            this.LoggingThreshold = loggingThreshold;
            this.internalLogger = internalLogger;
            // An interval of zero or less is stored in timerInterval but leaves the running
            // timer's interval unchanged.
            this.timerInterval = interval;
            if (timerInterval > 0)
            {
                eventTimer.Interval = timerInterval;
            }
        }

        private void InitializeTimer()
        {
            eventTimer = new Timer();
            eventTimer.Interval = timerInterval;
            eventTimer.Elapsed += ProcessQueue;
            eventTimer.AutoReset = true;
            eventTimer.Start();
        }

        /// <summary>
        /// The timer runs this on a thread-pool thread. It drains the whole queue in one pass, and
        /// leaves it queued until Init has set a logger.
        /// </summary>
        private void ProcessQueue(object sender, ElapsedEventArgs e)
        {
            if (!isFlushing && internalLogger != null && messagequeue.Count > 0)
            {
                try
                {
                    // Stopping the timer while draining keeps further Elapsed events from starting
                    // a second drain on another thread. The finally block restarts it even if a
                    // write throws.
                    eventTimer.Stop();

                    while (messagequeue.Count > 0)
                    {
                        // were flushing, stop
                        if (isFlushing)
                        {
                            break;
                        }

                        QueueMessage outmessage;
                        if (messagequeue.TryDequeue(out outmessage))
                        {
                            ProcessMessage(outmessage);
                        }
                    }
                }
                catch (System.InvalidOperationException)
                {
                    // ignore 
                }
                finally
                {
                    eventTimer.Start();
                }
            }
        }

        /// <summary>
        /// ProcessQueue and FlushLog both call this after a dequeue, so the message has already
        /// left the queue and a throw here does not put it back.
        /// </summary>
        private void ProcessMessage(QueueMessage logmessage)
        {
            if (internalLogger != null)
            {
                switch (logmessage.Type)
                {
                    case QueueMessage.QueueType.MessageOnly:
                        internalLogger.Write(logmessage.Message, logmessage.Severity);
                        break;
                    case QueueMessage.QueueType.ExceptionOnly:
                        internalLogger.Write(logmessage.ExceptionObject, logmessage.Severity);
                        break;
                    case QueueMessage.QueueType.MessageAndException:
                        internalLogger.Write(logmessage.Message, logmessage.ExceptionObject, logmessage.Severity);
                        break;
                    default:
                        internalLogger.Write(logmessage.Message, logmessage.Severity);
                        break;
                }
            }
            else
            {
                // ProcessQueue never reaches this because it checks internalLogger first, and Init
                // never sets it back to null. A FlushLog call before Init with a non-empty queue
                // does reach it, and FlushLog does not catch this exception.
                throw new NullReferenceException("No System Logger Defined, the Logging system must be initialized with a valid logger");
            }
        }
        #endregion

        public static Logger Instance
        {
            get
            {
                if (instance == null)
                {
                    lock (syncRoot)
                    {
                        if (instance == null)
                            instance = new Logger();
                    }
                }

                return instance;
            }
        }

        #region Log
        /// <summary>
        /// Uses the Debug default, so the message is queued only when the threshold is Debug. With
        /// a threshold of Warning the check is 3 &lt;= 1, which fails, and the message is dropped.
        /// </summary>
        public void Log(string message)
        {
            if (DEFAULT_MESSAGE_SEVERITY <= LoggingThreshold)
            {
                this.messagequeue.Enqueue(new QueueMessage(message, DEFAULT_MESSAGE_SEVERITY));
            }
        }

        /// <summary>
        /// Example: a threshold of Warning (1) queues Error (0) and Warning (1) but drops
        /// Informational (2) and Debug (3).
        /// </summary>
        public void Log(string message, MessageSeverity errorlevel)
        {
            if (errorlevel <= LoggingThreshold)
            {
                this.messagequeue.Enqueue(new QueueMessage(message, errorlevel));
            }
        }

        public void Log(Exception exception)
        {
            if (DEFAULT_MESSAGE_SEVERITY <= LoggingThreshold)
            {
                this.messagequeue.Enqueue(new QueueMessage(exception, DEFAULT_MESSAGE_SEVERITY));
            }
        }

        public void Log(Exception exception, MessageSeverity errorlevel)
        {
            if (errorlevel <= LoggingThreshold)
            {
                this.messagequeue.Enqueue(new QueueMessage(exception, errorlevel));
            }
        }

        public void Log(string message, Exception exception, MessageSeverity errorlevel)
        {
            if (errorlevel <= LoggingThreshold)
            {
                this.messagequeue.Enqueue(new QueueMessage(message, exception, errorlevel));
            }
        }
        #endregion

        /// <summary>
        /// Runs on the caller's thread and blocks until the queue is empty; messages enqueued
        /// during the loop are drained too.
        /// </summary>
        public void FlushLog()
        {
            try
            {
                isFlushing = true;

                while (messagequeue.Count > 0)
                {
                    QueueMessage outmessage;
                    if (messagequeue.TryDequeue(out outmessage))
                    {
                        ProcessMessage(outmessage);
                    }
                }                
            }
            catch (System.InvalidOperationException)
            {
                // ignore 
            }
            finally
            {
                isFlushing = false;
            }
        }

        public void SetThreshold(MessageSeverity threshold)
        {
            this.LoggingThreshold = threshold;
        }

        /// <summary>
        /// Flushes whatever is still queued when the Logger is finalized, but only once a back end
        /// has been set.
        /// </summary>
        ~Logger()
        {
            if (internalLogger != null)
            {
                FlushLog();
            }
        }
    }
}
