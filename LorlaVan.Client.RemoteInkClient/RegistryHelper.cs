using System;
using Smart.ConnectorForLync.Shared;
using LorlaVan.Shared.Logging;
using Microsoft.Win32;

namespace LorlaVan.Client.RemoteInkClient
{
    public static class RegistryHelper
    {
        private const string SRS_LyncRoomKey = "Software\\Microsoft\\LyncRoom";
        private const string SRS_MajorVersionValue = "MajorVersion";

        /// <summary>
        /// Returns SRS only when the LyncRoom key exists in either registry view and its
        /// MajorVersion converts to a nonzero number. A missing key, zero or an absent value
        /// (Convert turns null into 0) gives Standalone. So does any exception, such as a non-numeric
        /// value.
        /// </summary>
        public static ClientType GetClientType()
        {
            RegistryKey localMachine = null;
            RegistryKey lyncRoomKey = null;

            try
            {
                // The 64-bit view is tried first, then the 32-bit view.
                localMachine = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
                lyncRoomKey = localMachine.OpenSubKey(SRS_LyncRoomKey);
                if (lyncRoomKey == null)
                {
                    // The 64-bit base key is released before it is replaced, because the finally
                    // block disposes only the last one held.
                    localMachine.Dispose();

                    localMachine = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);
                    lyncRoomKey = localMachine.OpenSubKey(SRS_LyncRoomKey);
                    if (lyncRoomKey == null)
                    {
                        return ClientType.Standalone;
                    }
                }
                if (Convert.ToUInt32(lyncRoomKey.GetValue(SRS_MajorVersionValue)) != 0)
                {
                    return ClientType.SRS;
                }
            }
            catch (Exception ex)
            {
                // do nothing - just log it
                Logger.Instance.Log(string.Format("Looking up registry for SRS room system throws exception: {0}", ex.GetType().ToString()), MessageSeverity.Warning);
            }
            finally
            {
                if (lyncRoomKey != null)
                {
                    lyncRoomKey.Dispose();
                    lyncRoomKey = null;
                }

                if (localMachine != null)
                {
                    localMachine.Dispose();
                    localMachine = null;
                }
            }

            return ClientType.Standalone;
        }
    }
}
