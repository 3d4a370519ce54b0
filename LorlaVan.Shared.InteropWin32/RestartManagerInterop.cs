using System;
using System.Runtime.InteropServices;

namespace LorlaVan.Shared.InteropWin32
{
    /// <summary>
    /// Registers the running process with the Windows restart manager, so that it is started again
    /// after an update or a restart of the machine. Systems without the API raise
    /// EntryPointNotFoundException.
    /// </summary>
    public static class RestartManagerInterop
    {
        [Flags]
        public enum RestartFlags
        {
            None = 0
        }

        /// <summary>
        /// Returns an HRESULT, S_OK (0) on success. A null command line restarts the process
        /// without arguments.
        /// </summary>
        [DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
        public static extern int RegisterApplicationRestart(string pwzCommandline = null, RestartFlags dwFlags = RestartFlags.None);
    }
}
