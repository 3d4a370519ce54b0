/*
 * Reads typed settings by key, first from a per-user XML file and then from the application's own
 * configuration file, and writes or clears values in that per-user file. Every typed getter goes
 * through GetString, which asks TryGetLocalString and falls back to
 * ConfigurationManager.AppSettings only when the key is absent locally. The per-user file lives
 * under either the user's application data folder or the temp folder, chosen by
 * UseTempConfigFilePath, plus a company subfolder and "RemoteInk". Each read, write or reset
 * reopens that file from disk, so the file is not cached.
 */
using LorlaVan.Shared.Logging;
using System;
using System.Globalization;
using System.Configuration;
using System.IO;
using System.Reflection;

namespace LorlaVan.Client.RemoteInkProxy
{
    public class Config
    {
        /// <summary>
        /// Backing field for UseTempConfigFilePath; false by default, so the application data
        /// folder is used until the property is set.
        /// </summary>
        static bool useTempConfigFilePath;
        public static string LogSource
        {
            get
            {
                return GetString("EventSource", "Remote Ink Proxy Service");
            }
        }

        public static MessageSeverity LogLevel
        {
            get
            {
                return GetMessageSeverity("LogLevel", MessageSeverity.Informational);
            }
        }

        /// <summary>
        /// Absent keys give defaultValue silently, while present but unparsable values log a
        /// warning; for example "12x" logs and returns defaultValue.
        /// </summary>
        protected internal static Int32 GetInteger(string key, Int32 defaultValue)
        {
            Int32 intOut = defaultValue;
            String rawValue = GetString(key, null);
            if (rawValue != null && !Int32.TryParse(rawValue, NumberStyles.Integer, CultureInfo.InvariantCulture, out intOut))
            {
                Logger.Instance.Log(key + ": Cannot parse value '" + rawValue + "' as integer", MessageSeverity.Warning);
                // TryParse has already set intOut to 0 on failure, so the default must be restored
                // here.
                intOut = defaultValue;
            }
            return intOut;
        }

        /// <summary>
        /// Same pattern as GetInteger with UInt16 range checking, so "-1" or "70000" are rejected
        /// and fall back to defaultValue.
        /// </summary>
        protected internal static System.UInt16 GetUInteger16(string key, UInt16 defaultValue)
        {
            UInt16 intOut = defaultValue;
            String rawValue = GetString(key, null);
            if (rawValue != null && !UInt16.TryParse(rawValue, NumberStyles.Integer, CultureInfo.InvariantCulture, out intOut))
            {
                Logger.Instance.Log(key + ": Cannot parse value '" + rawValue + "' as UInt16", MessageSeverity.Warning);
                // Restores the default that the failed TryParse overwrote with 0.
                intOut = defaultValue;
            }
            return intOut;
        }

        /// <summary>
        /// Boolean.TryParse accepts only "true" or "false" in any letter case, so values such as
        /// "1" or "yes" log a warning and return defaultValue.
        /// </summary>
        protected internal static Boolean GetBool(String key, Boolean defaultValue)
        {
            Boolean value = defaultValue;
            String rawValue = GetString(key, null);
            if (rawValue != null && !Boolean.TryParse(rawValue, out value))
            {
                Logger.Instance.Log(key + ": Cannot parse value '" + rawValue + "' as boolean", MessageSeverity.Warning);
                value = defaultValue;
            }
            return value;
        }

        /// <summary>
        /// A key found in the local file wins even when its stored value is empty; otherwise the
        /// application setting is used, and defaultValue is used when that is missing or
        /// unreadable.
        /// </summary>
        protected internal static String GetString(String key, String defaultValue)
        {
            string configValue = defaultValue;

            if (TryGetLocalString(key, defaultValue, out configValue))
            {
                return configValue;
            }

            // If we have not retrieved in anyway, grab from the static assembly.
            try
            {
                configValue = ConfigurationManager.AppSettings.Get(key);
                if (configValue == null)
                {
                    configValue = defaultValue;
                }
            }
            catch (ConfigurationErrorsException e)
            {
                // configValue still holds defaultValue from the out parameter here, so a read
                // error returns the default.
                Logger.Instance.Log("Cannot read key '" + key + "' from configuration file.", e, MessageSeverity.Error);
            }
            return configValue;
        }

        /// <summary>
        /// Enum.TryParse also accepts numeric text, so "99" parses but fails IsDefined and falls
        /// back with a warning; names are matched case-sensitively.
        /// </summary>
        protected internal static MessageSeverity GetMessageSeverity(string key, MessageSeverity defaultValue)
        {
            MessageSeverity output = defaultValue;
            string rawValue = GetString(key, null);
            if (rawValue != null)
            {
                if (!Enum.TryParse(rawValue, out output) || !Enum.IsDefined(typeof(MessageSeverity), output))
                {
                    Logger.Instance.Log(key + ": Cannot parse value '" + rawValue + "' as Message Severity", MessageSeverity.Warning);
                    output = defaultValue;
                }
            }
            return output;
        }

        /// <summary>
        /// Only the root folder; ConfigFolderPath adds the company and "RemoteInk" parts.
        /// </summary>
        protected internal static string ConfigFilePathBase
        {
            get
            {
                string configFileShellPath = null;
                if (UseTempConfigFilePath)
                {
                    configFileShellPath = Path.GetTempPath();
                }
                else
                {
                    configFileShellPath = System.Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                }

                return configFileShellPath;
            }
        }

        /// <summary>
        /// Uses the Company value from AssemblyCompanyAttribute as a folder name, and creates the
        /// whole folder chain on every access so later opens and saves have a place to write.
        /// </summary>
        static string ConfigFolderPath
        {
            get
            {
                Assembly currentAssembly = Assembly.GetCallingAssembly();

                AssemblyCompanyAttribute assemblyCompanyAttribute = Attribute.GetCustomAttribute(currentAssembly, typeof(AssemblyCompanyAttribute)) as AssemblyCompanyAttribute;

                string configFilePath = Path.Combine(ConfigFilePathBase, assemblyCompanyAttribute.Company, "RemoteInk");

                Directory.CreateDirectory(configFilePath);

                return configFilePath;
            }
        }

        static string ConfigFilePath
        {
            get
            {
                return Path.Combine(ConfigFolderPath, "RemoteInkClientSettings.xml");
            }
        }

        /// <summary>
        /// Returns null when the mapped file cannot be opened, and callers check for that; a
        /// missing file still yields an empty Configuration that can be saved later.
        /// </summary>
        private static Configuration LocalConfiguration
        {
            get
            {
                string configFilePath = ConfigFilePath;

                ExeConfigurationFileMap configFileMap = new ExeConfigurationFileMap();
                configFileMap.ExeConfigFilename = configFilePath;

                Configuration localConfig = null;

                try
                {
                    localConfig = ConfigurationManager.OpenMappedExeConfiguration(configFileMap, ConfigurationUserLevel.None);
                }
                catch (ConfigurationErrorsException e)
                {
                    Logger.Instance.Log(String.Format("Failed to read config from {0}", configFilePath), e, MessageSeverity.Informational);
                }

                return localConfig;
            }
        }

        /// <summary>
        /// Returns true only when the key exists in the local file; value is then the stored
        /// string, otherwise defaultValue.
        /// </summary>
        protected internal static Boolean TryGetLocalString(String key, String defaultValue, out String value)
        {
            Boolean stringFound = false;
            value = defaultValue;

            Configuration localConfig = LocalConfiguration;

            try
            {
                if (localConfig != null)
                {
                    KeyValueConfigurationElement keyValueConfigurationElement = localConfig.AppSettings.Settings[key];

                    if (keyValueConfigurationElement != null)
                    {
                        value = keyValueConfigurationElement.Value;
                        stringFound = true;
                    }
                }
            }
            catch (ConfigurationErrorsException e)
            {
                Logger.Instance.Log(String.Format("Cannot read key {0} from the local config.", key), e, MessageSeverity.Error);
            }

            return stringFound;
        }

        /// <summary>
        /// A non-null value is stored as its ToString() text, adding or updating the key, and a
        /// null value removes an existing key. A null value for an absent key changes nothing but
        /// still saves and returns true. False is returned only when the local file could not be
        /// opened or saving fails.
        /// </summary>
        protected internal static Boolean SetValue(String key, Object value)
        {
            Boolean inserted = false;
            Configuration localConfig = LocalConfiguration;
            try
            {
                if (localConfig == null)
                {
                    Logger.Instance.Log(String.Format("Configuration not created properly when setting key {0}", key), MessageSeverity.Error);
                }
                else
                {
                    if (localConfig.AppSettings.Settings[key] == null && value != null)
                    {
                        localConfig.AppSettings.Settings.Add(new KeyValueConfigurationElement(key, value.ToString()));
                    }
                    else if (localConfig.AppSettings.Settings[key] != null)
                    {
                        if (value != null)
                        {
                            //Update existing
                            localConfig.AppSettings.Settings[key].Value = value.ToString();
                        }
                        else
                        {
                            //Remove existing
                            localConfig.AppSettings.Settings.Remove(key);
                        }
                    }

                    localConfig.Save(ConfigurationSaveMode.Minimal);
                    // Drops the cached appSettings section so that later ConfigurationManager
                    // reads reload it.
                    ConfigurationManager.RefreshSection("appSettings");

                    inserted = true;
                }
            }
            catch (ConfigurationErrorsException e)
            {
                Logger.Instance.Log(String.Format("Cannot save config parameter with an invalid key({0}) or value({1}).", key, value), e, MessageSeverity.Error);
            }

            return inserted;
        }

        internal static bool UseTempConfigFilePath
        {
            get { return useTempConfigFilePath; }
            // The field is assigned before logging so that the logged path, and the folder it
            // creates, belong to the new location.
            set
            {
                useTempConfigFilePath = value;
                Logger.Instance.Log(String.Format("Switching Config to be stored at {0}", ConfigFilePath), MessageSeverity.Informational);
            }
        }

        internal static void Reset()
        {
            Configuration localConfig = LocalConfiguration;
            if (localConfig == null)
            {
                Logger.Instance.Log("Configuration not created properly for Config.Reset", MessageSeverity.Error);
                return;
            }

            Logger.Instance.Log("Resetting user-level configuration", MessageSeverity.Debug);
            // AllKeys is taken as an array first so keys can be removed while looping over it.
            string[] allKeysArray = localConfig.AppSettings.Settings.AllKeys;
            foreach (string key in allKeysArray)
            {
                localConfig.AppSettings.Settings.Remove(key);
            }
            localConfig.Save(ConfigurationSaveMode.Minimal);
            ConfigurationManager.RefreshSection("appSettings");
        }
    }
}
