/*
 * Logging sink that forwards each entry to a duplex service client through its callback channel,
 * or writes it to the console when no callback was supplied. The three Write overloads turn
 * exceptions into message and stack trace text, so the remote side receives only strings plus a
 * severity.
 */
using System;
using LorlaVan.Client.RemoteInkProxy;

namespace LorlaVan.Shared.Logging
{
    public class WcfRelayLogger : ILogSystem
    {
        /// <summary>
        /// Null selects console output; it is set only in the constructor and never reassigned.
        /// </summary>
        private IRemoteInkProxyCallback _callback;

        //==============================================================================================
        public WcfRelayLogger(IRemoteInkProxyCallback callback)
        {
            _callback = callback;
        }

        //==============================================================================================
        public void Write(string message, MessageSeverity loglevel)
        {
            if (_callback != null)
            {
                _callback.OnLog(message, loglevel);
            }
            else
            {
                Console.WriteLine("[{0}] {1}", loglevel, message);
            }
        }

        //==============================================================================================
        public void Write(Exception exception, MessageSeverity loglevel)
        {
            if (_callback != null)
            {
                // Unlike the console line, the remote text has no severity prefix, because
                // severity travels as a separate argument.
                _callback.OnLog(string.Format("{0} - {1}", exception.Message, exception.StackTrace), loglevel);
            }
            else
            {
                Console.WriteLine("[{0}] {1} - {2}", loglevel, exception.Message, exception.StackTrace);
            }
        }

        //==============================================================================================
        public void Write(string message, Exception exception, MessageSeverity loglevel)
        {
            if (_callback != null)
            {
                // The remote text takes the form "message : exception message - stack trace".
                _callback.OnLog(string.Format("{0} : {1} - {2}", message, exception.Message, exception.StackTrace), loglevel);
            }
            else
            {
                Console.WriteLine("[{0}] {1} : {2} - {3}", loglevel, message, exception.Message, exception.StackTrace);
            }
        }
    }
}
