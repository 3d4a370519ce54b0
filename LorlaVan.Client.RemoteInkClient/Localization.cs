/*
 * Wraps a native localization DLL through P/Invoke and exposes it as a singleton. The private
 * constructor initializes the library when the class is first used. If the DLL cannot be loaded or
 * Initialize throws, _initialized stays false and every lookup falls back: GetTranslatedString
 * returns its input and GetLocaleCode returns "en_US". The finalizer uninitializes the library
 * only when initialization succeeded.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;
using System.Windows;

namespace LorlaVan.Client.RemoteInkClient
{
    public class Localization
    {
        /// <summary>
        /// Created by the static initializer, so the native Initialize runs once per AppDomain.
        /// </summary>
        private static Localization _instance = new Localization();
        private bool _initialized;
        private const string DllName = "Localization-vc100-mt-x86.dll";

        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        private static extern void Initialize(string productId, string stringsFileName);

        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        private static extern void UnInitialize();

        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        private static extern void GetTranslatedString(string key, [MarshalAs(UnmanagedType.LPWStr)] StringBuilder translatedString);

        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        private static extern void GetLocaleCode([MarshalAs(UnmanagedType.LPWStr)] StringBuilder localeCode);

        private Localization()
        {
            try
            {
                // use "C4L" as the dll's filename
                Initialize("C4L", "C4L");
                _initialized = true;
            }
            catch (Exception)
            {
            }
        }

        ~Localization()
        {
            if (_initialized)
            {
                try
                {
                    UnInitialize();
                }
                catch (Exception)
                {
                }
            }
        }

        public static Localization Instance
        {
            get { return _instance; }
        }

        public string GetTranslatedString(string source, string comment = "")
        {
            if (_initialized)
            {
                try
                {
                    // This 1024-character buffer is what the native function fills; any exception
                    // from the call returns the untranslated source instead.
                    StringBuilder translatedString = new StringBuilder(1024);
                    GetTranslatedString(source, translatedString);
                    return translatedString.ToString();
                }
                catch (Exception)
                {
                }
            }

            return source;
        }

        public string GetLocaleCode()
        {
            if (_initialized)
            {
                try
                {
                    StringBuilder localeCode = new StringBuilder(1024);
                    GetLocaleCode(localeCode);
                    return localeCode.ToString();
                }
                catch (Exception)
                {
                }
            }

            // Used when the library did not initialize or the native call threw.
            return "en_US";
        }
    }
}
