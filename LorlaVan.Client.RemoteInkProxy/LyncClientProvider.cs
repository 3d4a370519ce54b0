using System;
using Microsoft.Lync.Model;
using Microsoft.Win32;
using Ninject.Activation;
using LorlaVan.Shared.Logging;

namespace LorlaVan.Client.RemoteInkProxy
{
    /// <summary>
    /// Ninject provider that hands out the running chat client, or null when its registry key is
    /// absent under both views of HKCU.
    /// </summary>
    public class LyncClientProvider : Provider<LyncClient>
    {
        private const string _lyncRegistry = @"Software\Microsoft\Office\15.0\Lync";
        private const string _playSoundFeedbackName = "playSoundFeedback";

        //==============================================================================================
        protected override LyncClient CreateInstance(IContext context)
        {
            LyncClient lyncClient = null;
            RegistryKey hives = null;
            RegistryKey lyncKey = null;

            try
            {
                // This is a workaround for the fact that Lync 64bit is not installed as a registry 
                // key under wow6432 on a 32 bit system. Lync 32 bit is located under both registry hives, however.
                //
                // Because of this, we must figure out if it is installed on this system, before calling
                // the Microsoft.Lync.Model.LyncClient.GetClient() method in order to find out which registry hive 
                // contains Lync's settings.
                //
                hives = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Registry64);
                // Opened writable because the feedback value may be changed below; a read-only
                // handle would make SetValue throw.
                lyncKey = hives.OpenSubKey(_lyncRegistry, true);
                if (lyncKey == null)
                {
                    // The 64-bit handle is released before it is replaced, since the finally block
                    // only disposes the last one held.
                    hives.Dispose();
                    hives = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Registry32);
                    lyncKey = hives.OpenSubKey(_lyncRegistry, true);

                    // Lync not installed on this machine, stop here	
                    if (lyncKey == null)
                    {
                        // The finally block still disposes the open base key before null is
                        // returned.
                        return null;
                    }
                }

                // On Lync 2013, when not signed in, playsoundfeedback plays several sounds that are annoying
                uint playSoundFeedback = Convert.ToUInt32(lyncKey.GetValue(_playSoundFeedbackName, 1));
                bool disableFeedbackSounds = playSoundFeedback != 0;
                if (disableFeedbackSounds)
                {
                    lyncKey.SetValue(_playSoundFeedbackName, 0);
                    try
                    {
                        lyncClient = LyncClient.GetClient(true);
                    }
                    finally
                    {
                        // Restores the user's setting right after GetClient, also when it throws.
                        lyncKey.SetValue(_playSoundFeedbackName, playSoundFeedback, RegistryValueKind.DWord);
                    }
                }
                else
                {
                    lyncClient = LyncClient.GetClient(true);
                }
            }
            catch (Exception exc)
            {
                // The exception is logged whole, and lyncClient stays null, so any failure yields
                // null rather than an exception.
                Logger.Instance.Log("Setting Lync playSoundFeedback registry key throws exception", exc, MessageSeverity.Error);
            }
            finally
            {
                if (lyncKey != null)
                {
                    lyncKey.Dispose();
                    lyncKey = null;
                }

                if (hives != null)
                {
                    hives.Dispose();
                    hives = null;
                }
            }            

            return lyncClient;
        }
    }
}
