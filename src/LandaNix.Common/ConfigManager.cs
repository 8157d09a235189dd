/*
 * Loads client settings from a config file beside the executable into process-wide static
 * properties, writes some of them back, and tracks which server base URL requests should use. The
 * static constructor calls Refresh, so the first touch of any member reads the file. Refresh and
 * Save each reopen the file through a mapped configuration rather than the running application's
 * own config. HttpClientHelper reads PrefixUrl and LastToken on every request and calls the
 * switching methods when a server fails. The password is kept as plain text in memory and as
 * Base64 of AppUtil.AESEncrypt output on disk.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Text;

namespace LandaNix
{
    public static class ConfigManager
    {
        private static FileSystemWatcher _FileWatcher = new FileSystemWatcher();
        private const string _ConfigFileName = "LandaNix.exe.config";
        private const string _AutoLoginElementName = "AutoLogin";
        private const string _RestartTimeElementName = "RestartTime";
        private const string _DebugElementName = "Debug";
        private const string _TpElementName = "Tp";
        private const string _UserNameElementName = "UserName";
        private const string _PasswordElementName = "Password";
        private const string _PasswordPlainElementName = "PasswordPlain";
        private const string _PrefixUrlElementName = "neturl";
        private const string _PrefixUrlAuxiliariesElementName = "neturlAuxiliaries";

        /// <summary>
        /// PrefixUrl falls back to this value when the config gives no neturl, and ResetPrefixUrl
        /// returns to it.
        /// </summary>
        private static readonly string _PrefixUrlDefault = "http://tool-api.service.example/";
        private static readonly string _PrefixUrlAuxiliary = "http://tool-api2.service.example/";
        /// <summary>
        /// Built-in fallback list, which Init replaces when the config lists its own auxiliaries.
        /// </summary>
        private static readonly List<string> _PrefixUrlAuxiliaries = new List<string>() { _PrefixUrlAuxiliary, @"http://203.0.113.10:1080/" };
        /// <summary>
        /// A value of -1 means no auxiliary has been chosen, so the first
        /// SwitchNextPrefixUrlAuxiliary call moves to index 0.
        /// </summary>
        private static int _CurrentPrefixUrlAuxiliaryIndex = -1;

        static ConfigManager()
        {
            Refresh();
        }

        public static bool IsAutoLogin { get; set; }

        /// <summary>
        /// Four hours, kept whenever the config value is missing or does not parse.
        /// </summary>
        public static TimeSpan RestartTime { get; set; } = new TimeSpan(4, 00, 00);

        public static string PrefixUrl { get; private set; }


        /// <summary>
        /// True whenever PrefixUrl is not the built-in default, whether it came from the config or
        /// from a switch. HttpClientHelper.Request checks for false before it falls back to the
        /// auxiliary once.
        /// </summary>
        public static bool IsPrefixUrlSet { get; private set; } = false;

        /// <summary>
        /// True only when the config supplied neturl. ResetPrefixUrl then leaves PrefixUrl alone.
        /// </summary>
        public static bool IsPrefixUrlSetByConfig { get; private set; } = false;


        /// <summary>
        /// Filled from the X-Client-Token response header and sent back on each request while it is
        /// non-empty.
        /// </summary>
        public static string LastToken { get; set; }



        public static bool Debug { get; private set; }

        public static int Tp { get; set; }
        public static string UserName { get; set; }

        public static string Password { get; set; }

        /// <summary>
        /// Replaces the auxiliary list only when neturlAuxiliaries is non-blank. It splits on ','
        /// or ';', drops empty pieces and trims each one, so "a, b;;c" gives a, b and c. The
        /// current auxiliary index is not touched.
        /// </summary>
        private static void Init(KeyValueConfigurationCollection settings)
        {
            KeyValueConfigurationElement element = settings[_PrefixUrlAuxiliariesElementName];
            if (element != null && !string.IsNullOrWhiteSpace(element.Value))
            {
                _PrefixUrlAuxiliaries.Clear();
                foreach (string url in element.Value.Split(new char[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    _PrefixUrlAuxiliaries.Add(url.Trim());
                }
            }
        }

        /// <summary>
        /// Writes the in-memory values before reading the file back, so AutoLogin and Tp (and
        /// UserName and Password when non-empty) overwrite what is on disk for those keys, while
        /// all other keys are re-read.
        /// </summary>
        private static void _FileWatcher_Changed(object sender, FileSystemEventArgs e)
        {
            Save();
            Refresh();
        }

        /// <summary>
        /// Every step runs inside one try, so an exception is logged and leaves the properties read
        /// before it updated and those after it unchanged. Keys that are missing or fail to parse
        /// keep the previous value, except AutoLogin and neturl, which are always reassigned.
        /// </summary>
        public static void Refresh()
        {
            try
            {
                ExeConfigurationFileMap map = new ExeConfigurationFileMap();
                map.ExeConfigFilename = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, _ConfigFileName);
                Configuration configuration = ConfigurationManager.OpenMappedExeConfiguration(map, ConfigurationUserLevel.None);
                KeyValueConfigurationCollection settings = configuration.AppSettings.Settings;

                KeyValueConfigurationElement element = settings[_AutoLoginElementName];
                // Only the exact text "1" turns auto-login on.
                if (element != null && element.Value == "1")
                {
                    IsAutoLogin = true;
                }
                else
                {
                    IsAutoLogin = false;
                }

                element = settings[_PrefixUrlElementName];
                if (element != null && !string.IsNullOrWhiteSpace(element.Value))
                {
                    PrefixUrl = element.Value;
                    IsPrefixUrlSet = true;
                    IsPrefixUrlSetByConfig = true;
                }
                else
                {
                    // Returning to the default also undoes any earlier auxiliary switch. The
                    // auxiliary index keeps its value.
                    PrefixUrl = _PrefixUrlDefault;
                    IsPrefixUrlSet = false;
                    IsPrefixUrlSetByConfig = false;
                }

                element = settings[_RestartTimeElementName];
                TimeSpan restartTime;
                if (element != null && !string.IsNullOrWhiteSpace(element.Value) && TimeSpan.TryParse(element.Value, out restartTime))
                {
                    RestartTime = restartTime;
                }

                element = settings[_DebugElementName];
                bool debug;
                // bool.TryParse accepts "true" or "false" in any case, so a value such as "1"
                // leaves Debug as it was.
                if (element != null && !string.IsNullOrWhiteSpace(element.Value) && bool.TryParse(element.Value, out debug))
                {
                    Debug = debug;
                }

                // A log file is assigned only if Logger has none yet, so one set elsewhere is
                // kept.
                if (Debug && string.IsNullOrEmpty(Logger.LoggerFileName))
                {
                    Logger.LoggerFileName = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "$LandaNix.log");
                }

                element = settings[_TpElementName];
                int tp;
                if (element != null && !string.IsNullOrWhiteSpace(element.Value) && int.TryParse(element.Value, out tp))
                {
                    Tp = tp;
                }

                element = settings[_UserNameElementName];
                if (element != null && !string.IsNullOrWhiteSpace(element.Value))
                {
                    UserName = element.Value;
                }

                element = settings[_PasswordElementName];
                if (element != null && !string.IsNullOrWhiteSpace(element.Value))
                {
                    try
                    {
                        // Invalid Base64 or failed decryption yields an empty password, which Save
                        // then skips writing.
                        Password = GetDecryptedString(element.Value);
                    }
                    catch (Exception)
                    {
                        Password = "";
                    }
                }

                // PasswordPlain is read after Password, so it overrides the decrypted value
                // whenever both are present.
                element = settings[_PasswordPlainElementName];
                if (element != null && !string.IsNullOrWhiteSpace(element.Value))
                {
                    Password = element.Value;
                }

                Init(settings);
            }
            catch (Exception e)
            {
                Logger.LogException(e);
            }
        }

        /// <summary>
        /// Uses the fixed auxiliary field, not the current list, and sets the index to 0 so that
        /// SwitchNextPrefixUrlAuxiliary continues from entry 1.
        /// </summary>
        public static void SwitchToPrefixUrlAuxiliary()
        {
            PrefixUrl = _PrefixUrlAuxiliary;
            _CurrentPrefixUrlAuxiliaryIndex = 0;
            IsPrefixUrlSet = true;
        }

        /// <summary>
        /// With the two-entry default list and index -1, the first call moves to entry 0, the
        /// second to entry 1, and the third returns false because 1 &gt;= 2 - 1. An empty list
        /// always returns false.
        /// </summary>
        public static bool SwitchNextPrefixUrlAuxiliary()
        {
            if(_PrefixUrlAuxiliaries.Count == 0 || _CurrentPrefixUrlAuxiliaryIndex >= _PrefixUrlAuxiliaries.Count - 1)
            {
                return false;
            }

            _CurrentPrefixUrlAuxiliaryIndex++;
            PrefixUrl = _PrefixUrlAuxiliaries[_CurrentPrefixUrlAuxiliaryIndex];
            IsPrefixUrlSet = true;
            return true;
        }

        /// <summary>
        /// Clearing IsPrefixUrlSet re-arms the single auxiliary fallback in
        /// HttpClientHelper.Request.
        /// </summary>
        public static void ResetPrefixUrl()
        {
            if(IsPrefixUrlSetByConfig)
            {
                return;
            }

            PrefixUrl = _PrefixUrlDefault;
            IsPrefixUrlSet = false;
            _CurrentPrefixUrlAuxiliaryIndex = -1;
        }

        /// <summary>
        /// AutoLogin and Tp are always written, and added if missing. UserName and Password are
        /// written only when non-empty, so emptying them in memory leaves the old file values.
        /// Debug, RestartTime and the URLs are never written.
        /// </summary>
        public static void Save()
        {
            try
            {
                ExeConfigurationFileMap map = new ExeConfigurationFileMap();
                map.ExeConfigFilename = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, _ConfigFileName);
                Configuration configuration = ConfigurationManager.OpenMappedExeConfiguration(map, ConfigurationUserLevel.None);
                KeyValueConfigurationCollection settings = configuration.AppSettings.Settings;

                KeyValueConfigurationElement element = settings[_AutoLoginElementName];
                string autoLogin = IsAutoLogin ? "1" : "0";
                if (element != null)
                {
                    element.Value = autoLogin;
                }
                else
                {
                    settings.Add(_AutoLoginElementName, autoLogin);
                }

                element = settings[_TpElementName];
                if (element != null)
                {
                    element.Value = Tp.ToString();
                }
                else
                {
                    settings.Add(_TpElementName, Tp.ToString());
                }

                element = settings[_UserNameElementName];
                if (!string.IsNullOrEmpty(UserName))
                {
                    if (element != null)
                    {
                        element.Value = UserName;
                    }
                    else
                    {
                        settings.Add(_UserNameElementName, UserName);
                    }

                }

                element = settings[_PasswordElementName];
                if (!string.IsNullOrEmpty(Password))
                {
                    string encryptedString = GetEncryptedString(Password);
                    if (element != null)
                    {
                        element.Value = encryptedString;
                    }
                    else
                    {
                        settings.Add(_PasswordElementName, encryptedString);
                    }

                }

                // Modified mode writes only the settings that changed.
                configuration.Save(ConfigurationSaveMode.Modified);
            }
            catch (Exception e)
            {
                Logger.LogException(e);
            }
        }

        /// <summary>
        /// With an empty token, InitRequest stops adding the X-Client-Token header.
        /// </summary>
        public static void ClearLastToken()
        {
            LastToken = "";
        }

        /// <summary>
        /// UTF-8 bytes go through AppUtil.AESEncrypt and then Base64. GetDecryptedString reverses
        /// the steps in the opposite order.
        /// </summary>
        private static string GetEncryptedString(string source)
        {
            byte[] encrypted = AppUtil.AESEncrypt(Encoding.UTF8.GetBytes(source));
            return Convert.ToBase64String(encrypted);
        }

        private static string GetDecryptedString(string source)
        {
            byte[] decrypted = AppUtil.AESDecrypt(Convert.FromBase64String(source));
            return Encoding.UTF8.GetString(decrypted);
        }
    }
}
