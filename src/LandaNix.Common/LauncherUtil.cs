/*
 * Start-up and update helpers: MD5 digests of files and of a device string as lowercase hex,
 * downloads of update files, the per-user Run key for auto-start, the machine-wide FIPS policy, OS
 * version mapping and path comparison. Download, registry and process-inspection failures are
 * caught and end in false or a log line instead of an exception.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using Microsoft.Win32;

namespace LandaNix
{
    /// <summary>
    /// 启动、更新所用的工具方法。
    /// </summary>
    public static class LauncherUtil
    {
        private const string RunKeyPath = @"Software\Microsoft\Windows\CurrentVersion\Run";
        private const string FipsKeyPath = @"SYSTEM\CurrentControlSet\Control\Lsa\FipsAlgorithmPolicy";
        private const string FipsValueName = "Enabled";

        /// <summary>
        /// FileShare.ReadWrite lets it hash a file another process still has open for writing; a
        /// missing file throws here.
        /// </summary>
        public static string GetFileMd5(string fileName)
        {
            using (MD5 md5 = MD5.Create())
            using (FileStream stream = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                return ToHex(md5.ComputeHash(stream));
            }
        }

        /// <summary>
        /// Any exception, including a failed download or a bad url, is logged and returns false;
        /// the target folder is created first.
        /// </summary>
        public static bool DownloadUpdateFile(string url, string name, string destFile)
        {
            try
            {
                string directory = Path.GetDirectoryName(destFile);
                if (!Directory.Exists(directory))
                {
                    Directory.CreateDirectory(directory);
                }
                // A relative url such as "files/a.dll" fails the absolute check and is prefixed
                // with ConfigManager.PrefixUrl.
                Uri uri;
                if (!Uri.TryCreate(url, UriKind.Absolute, out uri))
                {
                    uri = new Uri(ConfigManager.PrefixUrl + url);
                }
                using (WebClient client = new WebClient())
                {
                    client.DownloadFile(uri, destFile);
                }
                Logger.Log("Download " + name + " succeed. dest: " + destFile, true);
                return true;
            }
            catch (Exception e)
            {
                Logger.Log("Download " + name + " failed. url: " + url + " Exception: " + e.Message, true);
                return false;
            }
        }

        /// <summary>
        /// Auto-start uses the current user's Run key; the path is quoted so one containing spaces
        /// still starts.
        /// </summary>
        public static bool RegisterAutoStart(string file, string name, bool autoStart)
        {
            try
            {
                using (RegistryKey key = Registry.CurrentUser.CreateSubKey(RunKeyPath))
                {
                    if (autoStart)
                    {
                        key.SetValue(name, "\"" + file + "\"");
                    }
                    else if (key.GetValue(name) != null)
                    {
                        // DeleteValue throws when the value is missing, hence the GetValue check;
                        // turning off auto-start that was never set just returns true.
                        key.DeleteValue(name);
                    }
                }
                return true;
            }
            catch (Exception e)
            {
                Logger.Log("RegisterAutoStart failed. " + e.Message, true);
                return false;
            }
        }

        /// <summary>
        /// 进程是否从本程序的目录启动。
        /// </summary>
        public static bool CheckModule(Process process)
        {
            try
            {
                // Reading MainModule can throw, and such a process counts as not ours;
                // GetDirectoryName has no trailing backslash while BaseDirectory does, which
                // AreFileNameEquals evens out.
                string directory = Path.GetDirectoryName(process.MainModule.FileName);
                return AreFileNameEquals(directory, AppDomain.CurrentDomain.BaseDirectory);
            }
            catch (Exception)
            {
                return false;
            }
        }

        public static string GetDeviceId()
        {
            using (MD5 md5 = MD5.Create())
            {
                // The same machine name, domain and processor count always give the same id, e.g.
                // "PC1|WORKGROUP|8" hashed to 32 hex characters.
                string source = Environment.MachineName + "|" + Environment.UserDomainName + "|" + Environment.ProcessorCount;
                return ToHex(md5.ComputeHash(Encoding.UTF8.GetBytes(source)));
            }
        }

        public static OSVersion GetOSVersion()
        {
            OperatingSystem os = Environment.OSVersion;
            if (os.Platform != PlatformID.Win32NT)
            {
                return OSVersion.Unknown;
            }
            Version v = os.Version;
            // 5.0 and below is PreWinXP, 5.1 WinXP, other 5.x Win2003, 6.0 Vista, 6.1 Win7, 6.2
            // Win8; any later NT version, such as 6.3 or 10.0, is PostWin8.
            if (v.Major < 5 || (v.Major == 5 && v.Minor == 0))
            {
                return OSVersion.PreWinXP;
            }
            if (v.Major == 5)
            {
                return v.Minor == 1 ? OSVersion.WinXP : OSVersion.Win2003;
            }
            if (v.Major == 6 && v.Minor == 0)
            {
                return OSVersion.WinVista;
            }
            if (v.Major == 6 && v.Minor == 1)
            {
                return OSVersion.Win7;
            }
            if (v.Major == 6 && v.Minor == 2)
            {
                return OSVersion.Win8;
            }
            return OSVersion.PostWin8;
        }

        /// <summary>
        /// Case-insensitive after turning / into \ and trimming trailing backslashes, so "C:/App/"
        /// equals "c:\app"; null compares as empty.
        /// </summary>
        public static bool AreFileNameEquals(string fileName1, string fileName2)
        {
            return string.Equals(NormalizeFileName(fileName1), NormalizeFileName(fileName2), StringComparison.OrdinalIgnoreCase);
        }

        public static bool ReadFipsPolicy()
        {
            try
            {
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(FipsKeyPath))
                {
                    // A missing key or value reads as off; any nonzero value, e.g. 1, reads as on,
                    // and a read failure is logged and reads as off.
                    object value = key?.GetValue(FipsValueName);
                    return value != null && Convert.ToInt32(value) != 0;
                }
            }
            catch (Exception e)
            {
                Logger.Log("ReadFipsPolicy failed. " + e.Message, true);
                return false;
            }
        }

        public static void SetFipsPolicy(int value)
        {
            try
            {
                // Writing under HKEY_LOCAL_MACHINE needs administrator rights; a failure is only
                // logged, so callers cannot tell it happened.
                using (RegistryKey key = Registry.LocalMachine.CreateSubKey(FipsKeyPath))
                {
                    key.SetValue(FipsValueName, value, RegistryValueKind.DWord);
                }
            }
            catch (Exception e)
            {
                Logger.Log("SetFipsPolicy failed. " + e.Message, true);
            }
        }

        private static string NormalizeFileName(string fileName)
        {
            return (fileName ?? "").Replace('/', '\\').TrimEnd('\\');
        }

        private static string ToHex(byte[] bytes)
        {
            StringBuilder sb = new StringBuilder();
            foreach (byte b in bytes)
            {
                // Two lowercase digits per byte, e.g. 0x0A becomes "0a", so a 16-byte MD5 gives 32
                // characters.
                sb.Append(b.ToString("x2"));
            }
            return sb.ToString();
        }
    }
}
