/*
 * Supplies user-facing text: button labels, message box titles, error messages and toolbar labels.
 * Each is a static property that looks up its English text through Localization.Instance on every
 * read. Because the lookup happens on each access, nothing is cached here. A translation from the
 * native library is used when available, and the English text otherwise.
 */
namespace LorlaVan.Client.RemoteInkClient
{
    class StringConstants
    {
        /// <summary>
        /// Returns the translated "OK" label.
        /// </summary>
        public static string CANCEL_BUTTON_LABEL {
            get
            {
                return GetTranslatedString("OK", "Label for 'OK' button");
            }
        }
        public static string ERROR_MB_TITLE {
            get
            {
                return GetTranslatedString("SMART Connector for Lync Error");
            }
        }
        public static string WARNING_MB_TITLE {
            get
            {
                return GetTranslatedString("SMART Connector for Lync Warning");
            }
        }
        /// <summary>
        /// Text for when no server license is free, so ink is unavailable.
        /// </summary>
        public static string EXCEEDED_LICENSE_ERROR {
            get
            {
                return GetTranslatedString("All the SMART Meeting Pro Server licenses are in use. SMART Ink is temporarily unavailable. Contact your system administrator if the issue continues.");
            }
        }
        /// <summary>
        /// Tells the user to update credentials and save the password in the Lync client.
        /// </summary>
        public static string NO_CREDENTIALS_ERROR {
            get
            {
                return GetTranslatedString("Unable to log in to the SMART Meeting Pro Server. Update your credentials and select \"Remember my password\" in the Microsoft Lync client.");
            }
        }
        /// <summary>
        /// Text for when the share is not a full desktop or monitor.
        /// </summary>
        public static string NOT_DESKTOP_SHARING_ERROR {
            get
            {
                return GetTranslatedString("SMART Ink is available with Desktop Sharing only. Select Desktop Sharing or the appropriate monitor in the Lync client.");
            }
        }
        /// <summary>
        /// Text for viewers when the presenter has turned ink off.
        /// </summary>
        public static string OVERLAY_DISABLED {
            get
            {
                return GetTranslatedString("The presenter has disabled SMART Ink");
            }
        }
        public static string OVERLAY_ERROR {
            get
            {
                return GetTranslatedString("SMART Ink is unavailable");
            }
        }
        /// <summary>
        /// Catch-all error text that points the user to the Windows Event Log.
        /// </summary>
        public static string GENERIC_ERROR_MESSAGE {
            get
            {
                return GetTranslatedString("SMART Ink is temporarily unavailable. There might be more information in the Windows Event Log. Contact your system administrator if the issue continues.");
            }
        }
        /// <summary>
        /// Toolbar caption; the tool labels follow.
        /// </summary>
        public static string TOOLBAR_TITLE {
            get
            {
                return GetTranslatedString("Remote Ink");
            }
        }
        public static string PEN {
            get
            {
                return GetTranslatedString("Pen");
            }
        }
        public static string HIGHLIGHTER {
            get
            {
                return GetTranslatedString("Highlighter");
            }
        }
        public static string ERASER {
            get
            {
                return GetTranslatedString("Eraser");
            }
        }
        public static string HELP {
            get
            {
                return GetTranslatedString("Help");
            }
        }

        /// <summary>
        /// Every property passes through here. When Localization did not initialize, the English
        /// source text comes back unchanged.
        /// </summary>
        private static string GetTranslatedString(string source, string comment = "")
        {
            return Localization.Instance.GetTranslatedString(source);
        }
    }
}
