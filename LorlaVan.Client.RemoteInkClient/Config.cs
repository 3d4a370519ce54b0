using System;
using System.Globalization;
using System.Linq;
using LorlaVan.Shared.Logging;

namespace LorlaVan.Client.RemoteInkClient
{
    /// <summary>
    /// The client's settings. They are read and written through the proxy's Config helpers, so
    /// both processes share the per-user settings file, which wins over the application settings.
    /// LogLevel is the proxy's own setting, inherited unchanged. Keys are the member names.
    /// </summary>
    public class Config : LorlaVan.Client.RemoteInkProxy.Config
    {
        public static new string LogSource
        {
            get { return GetString("LogSource", "Remote Ink Client"); }
        }

        /// <summary>Draws markers in the overlay's corners, to show where it sits.</summary>
        public static bool AugmentOverlay
        {
            get { return GetBool("AugmentOverlay", false); }
        }

        public static bool AutoDiscoverServiceEnabled
        {
            get { return GetBool("AutoDiscoverServiceEnabled", true); }
        }

        public static bool CacheServiceInfo
        {
            get { return GetBool("CacheServiceInfo", true); }
        }

        public static bool PromptUserForService
        {
            get { return GetBool("PromptUserForService", true); }
        }

        /// <summary>The last server address found, kept when CacheServiceInfo is on.</summary>
        public static string ServiceInfo
        {
            get { return GetString("ServiceInfo", ""); }
            set { SetValue("ServiceInfo", value); }
        }

        /// <summary>The ink server's port offered when the user is asked for a server.</summary>
        public static ushort ServicePort
        {
            get { return GetUInteger16("ServicePort", 808); }
        }

        /// <summary>The client endpoint in the application configuration for the ink server (IRemoteInk).</summary>
        public static string EndpointConfigurationName
        {
            get { return GetString("EndpointConfigurationName", "NetTcpBindingRemoteInkEndpoint"); }
        }

        /// <summary>The SIP address of the ink bot the proxy talks to; there is no default.</summary>
        public static string InkServerSIPAddress
        {
            get { return GetString("InkServerSIPAddress", null); }
        }

        /// <summary>Milliseconds that local ink stays before it fades out.</summary>
        public static int LocalInkRemovalDelay
        {
            get { return GetInteger("LocalInkRemovalDelay", 3000); }
        }

        public static ClientMode ClientMode
        {
            get
            {
                ClientMode mode = ClientMode.Personal;
                string rawValue = GetString("ClientMode", null);
                if (rawValue != null && (!Enum.TryParse(rawValue, out mode) || !Enum.IsDefined(typeof(ClientMode), mode)))
                {
                    Logger.Instance.Log("ClientMode: Cannot parse value '" + rawValue + "' as client mode", MessageSeverity.Warning);
                    mode = ClientMode.Personal;
                }
                return mode;
            }
        }

        /// <summary>
        /// The colour picker's custom colours, stored as a comma-separated list of integers; null
        /// when none are stored or the list cannot be parsed.
        /// </summary>
        public static int[] CustomColors
        {
            get
            {
                string rawValue = GetString("CustomColors", null);
                if (string.IsNullOrEmpty(rawValue))
                {
                    return null;
                }
                try
                {
                    return rawValue.Split(',').Select(c => int.Parse(c, NumberStyles.Integer, CultureInfo.InvariantCulture)).ToArray();
                }
                catch (Exception)
                {
                    Logger.Instance.Log("CustomColors: Cannot parse value '" + rawValue + "' as integers", MessageSeverity.Warning);
                    return null;
                }
            }
            set
            {
                SetValue("CustomColors", value == null ? null : string.Join(",", value.Select(c => c.ToString(CultureInfo.InvariantCulture))));
            }
        }
    }
}
