using System;
using LorlaVan.Shared.Logging;
using Microsoft.Win32;

namespace LorlaVan.Client.RemoteInkProxy.Tests
{
    internal static class TestEnvironment
    {
        /// <summary>
        /// The registry key without which LyncClientProvider hands out no client, and a logger that
        /// drops what it is given.
        /// </summary>
        public static void Prepare()
        {
            Registry.CurrentUser.CreateSubKey(@"Software\Microsoft\Office\15.0\Lync").Dispose();
            Logger.Instance.Init(MessageSeverity.Debug, new QuietLog(), 600000);
        }

        private class QuietLog : ILogSystem
        {
            public void Write(string message, MessageSeverity loglevel)
            {
            }

            public void Write(Exception exception, MessageSeverity loglevel)
            {
            }

            public void Write(string message, Exception exception, MessageSeverity loglevel)
            {
            }
        }
    }
}
