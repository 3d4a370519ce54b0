/*
 * Checks the shared Logger singleton. Init sets a Warning threshold, a recording log system and a
 * drain interval. Entries are queued only when their severity passes the threshold. FlushLog then
 * hands each queued entry to the ILogSystem overload for its kind (text, exception, or both), in
 * the order they were logged.
 */
using System;
using System.Collections.Generic;
using LorlaVan.Shared.Logging;
using Xunit;

namespace LorlaVan.Shared.Logging.Tests
{
    public class LoggerTests
    {
        /// <summary>
        /// Records each call as kind:message:severity. The lock guards the list because the
        /// logger's timer may also drain the queue onto it.
        /// </summary>
        private class RecordingLog : ILogSystem
        {
            public readonly List<string> Calls = new List<string>();

            public void Write(string message, MessageSeverity loglevel)
            {
                lock (Calls) Calls.Add("text:" + message + ":" + loglevel);
            }

            public void Write(Exception exception, MessageSeverity loglevel)
            {
                lock (Calls) Calls.Add("exception:" + exception.Message + ":" + loglevel);
            }

            public void Write(string message, Exception exception, MessageSeverity loglevel)
            {
                lock (Calls) Calls.Add("both:" + message + "/" + exception.Message + ":" + loglevel);
            }
        }

        [Fact]
        public void QueuesOnlyAtOrBelowThresholdAndFlushWritesEachKindThroughItsOverload()
        {
            var log = new RecordingLog();
            // A long interval keeps the timer from draining while the test flushes.
            Logger.Instance.Init(MessageSeverity.Warning, log, 600000);

            Logger.Instance.Log("error", MessageSeverity.Error);
            Logger.Instance.Log("warning", MessageSeverity.Warning);
            // Informational, the plain overload and the Debug exception all fall outside a Warning
            // threshold, so none of them may appear after the flush.
            Logger.Instance.Log("info", MessageSeverity.Informational);
            Logger.Instance.Log("plain");
            Logger.Instance.Log(new InvalidOperationException("boom"), MessageSeverity.Error);
            Logger.Instance.Log("context", new ArgumentException("bad"), MessageSeverity.Warning);
            Logger.Instance.Log(new Exception("dropped"), MessageSeverity.Debug);
            Logger.Instance.FlushLog();

            Assert.Equal(new[]
            {
                "text:error:Error",
                "text:warning:Warning",
                "exception:boom:Error",
                "both:context/bad:Warning",
            }, log.Calls);

            // After the threshold is lowered to Debug, the plain overload gets through and shows
            // Debug as its default severity. Index 4 shows the first four entries stay and that
            // nothing dropped earlier was kept for later.
            Logger.Instance.SetThreshold(MessageSeverity.Debug);
            Logger.Instance.Log("plain");
            Logger.Instance.FlushLog();
            Assert.Equal("text:plain:Debug", log.Calls[4]);
        }
    }
}
