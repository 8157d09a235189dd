/*
 * Tests ConfigManager's static settings against the LandaNix.exe.config beside the test binaries.
 * The constructor snapshots the file and Dispose writes it back, clears UserName and Password and
 * calls Refresh, so later tests in the shared "Server" collection start from the shipped settings.
 * SetSetting edits appSettings directly through System.Configuration, bypassing ConfigManager, and
 * Refresh then shows how such values are read.
 */
using System;
using System.Configuration;
using System.IO;
using Xunit;

namespace LandaNix.Tests
{
    [Collection("Server")]
    public class ConfigManagerTests : IDisposable
    {
        private readonly string _configFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "LandaNix.exe.config");
        private readonly string _original;

        public ConfigManagerTests()
        {
            _original = File.ReadAllText(_configFile);
        }

        public void Dispose()
        {
            File.WriteAllText(_configFile, _original);
            ConfigManager.UserName = null;
            ConfigManager.Password = null;
            ConfigManager.Refresh();
        }

        [Fact]
        public void SaveKeepsThePasswordEncryptedAndRefreshReadsItBack()
        {
            ConfigManager.IsAutoLogin = true;
            ConfigManager.Tp = 1;
            ConfigManager.UserName = "13800000000";
            ConfigManager.Password = "secret-密码";
            ConfigManager.Save();

            string saved = File.ReadAllText(_configFile);
            // The saved file holds the user name as given but not the password text.
            Assert.DoesNotContain("secret", saved);
            Assert.Contains("13800000000", saved);

            // Changing the in-memory values before Refresh proves the asserted ones come back from
            // the file Save wrote, not from memory.
            ConfigManager.IsAutoLogin = false;
            ConfigManager.Tp = 0;
            ConfigManager.Password = "";
            ConfigManager.Refresh();

            Assert.True(ConfigManager.IsAutoLogin);
            Assert.Equal(1, ConfigManager.Tp);
            Assert.Equal("secret-密码", ConfigManager.Password);
            // The shipped prefix URL, on the port ServerFixture listens on.
            Assert.Equal("http://127.0.0.1:18080/", ConfigManager.PrefixUrl);
        }

        [Fact]
        public void UnreadablePasswordBecomesEmptyAndPlainPasswordWins()
        {
            // A Password value that does not decode reads back as empty, and a PasswordPlain
            // setting, once present, is used instead.
            SetSetting("Password", "not-base64!");
            ConfigManager.Refresh();
            Assert.Equal("", ConfigManager.Password);

            SetSetting("PasswordPlain", "plain");
            ConfigManager.Refresh();
            Assert.Equal("plain", ConfigManager.Password);
        }

        [Fact]
        public void ConfiguredPrefixStaysAndAuxiliariesComeFromTheSetting()
        {
            // A comma-separated list; the walk below shows ResetPrefixUrl restoring the configured
            // URL, then each SwitchNextPrefixUrlAuxiliary call moving PrefixUrl to the next entry,
            // trimmed and in order, and returning false after the second.
            SetSetting("neturlAuxiliaries", "http://127.0.0.1:1/, http://127.0.0.1:2/");
            ConfigManager.Refresh();
            Assert.True(ConfigManager.IsPrefixUrlSetByConfig);

            ConfigManager.ResetPrefixUrl();
            Assert.Equal("http://127.0.0.1:18080/", ConfigManager.PrefixUrl);

            var walked = new System.Collections.Generic.List<string>();
            while (ConfigManager.SwitchNextPrefixUrlAuxiliary())
            {
                walked.Add(ConfigManager.PrefixUrl);
            }
            Assert.Equal(new[] { "http://127.0.0.1:1/", "http://127.0.0.1:2/" }, walked);
        }

        private void SetSetting(string key, string value)
        {
            var map = new ExeConfigurationFileMap { ExeConfigFilename = _configFile };
            var configuration = ConfigurationManager.OpenMappedExeConfiguration(map, ConfigurationUserLevel.None);
            // Removing first leaves the key with just this value whether or not it already
            // existed.
            configuration.AppSettings.Settings.Remove(key);
            configuration.AppSettings.Settings.Add(key, value);
            configuration.Save(ConfigurationSaveMode.Modified);
        }
    }
}
