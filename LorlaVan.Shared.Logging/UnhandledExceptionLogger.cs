/*
 * Hooks AppDomain.UnhandledException once per process and forwards each unhandled exception to the
 * Logger queue at Error severity. Error has the lowest MessageSeverity value, so it passes every
 * threshold.
 */
using System;
namespace LorlaVan.Shared.Logging
{
    public class UnhandledExceptionLogger
    {
        private static UnhandledExceptionLogger instance;

        private UnhandledExceptionLogger()
        {
            AppDomain.CurrentDomain.UnhandledException += HandleException;
        }
        
        public static void Init()
        {
            if (instance == null)
            {
                instance = new UnhandledExceptionLogger();
            }
        }

        private void HandleException(object sender, UnhandledExceptionEventArgs e)
        {
            // ExceptionObject need not be an Exception; any other thrown object is logged through
            // its ToString text instead.
            Exception unhandledException = e.ExceptionObject as Exception;

            if (unhandledException != null)
            {
                Logger.Instance.Log("Unhandled Exception\n", unhandledException , MessageSeverity.Error);
            }
            else
            {
                Logger.Instance.Log("Unhandled Exception:\n" + e.ExceptionObject.ToString(), MessageSeverity.Error);
            }   
        }
    }
}
