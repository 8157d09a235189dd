/*
 * Runs a repeating self-update check that also supervises a worker process. A timer fires every 30
 * minutes, and an atomic flag lets only one check run at a time. Each check first asks the server
 * whether updating is allowed, which also supplies a task key. It then downloads every listed file
 * whose MD5 differs from the local copy into an UpdateCache folder and installs them, either by
 * copying them here or by handing a name|md5 list to Launcher.StartUpdate. After a Success it
 * keeps the import_pyd process count at one, and a separate timer sends a report every ten
 * minutes.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using LandaNix;
using LandaNix.Model;
using System.IO;

namespace UpdateTask
{
    public class UpdateService
    {
        /// <summary>
        /// Holds 0 when idle and 1 while a check runs. StartUpdate swaps it atomically, so
        /// overlapping timer ticks or manual calls skip instead of running two updates at once.
        /// </summary>
        private int _checkingUpdate;
        private Timer _checkUpdateTimer;


        /// <summary>
        /// Copied from _taskUpdateKey only when a check ends in Success. Failed or locked checks
        /// leave the previously published value in place.
        /// </summary>
        public string TaskUpdateKey { get; private set; }

        private Timer _reportTimer;

        public UpdateService()
        {

            // No due time or period is given, so this timer stays dormant until Start calls Change
            // on it.
            _checkUpdateTimer = new Timer(state => { StartUpdate(); });
            var reportTimeSpan = TimeSpan.FromMinutes(10);
            // The first report fires ten minutes after construction and then repeats every ten
            // minutes, whether or not Start has been called.
            _reportTimer = new Timer(state => { Report.ReportInfo(""); }, null, reportTimeSpan, reportTimeSpan);
            ConfigManager.Refresh();
            // These values are set on the shared HttpClientHelper before any request, so later
            // calls can use them. The OS string is sent as Base64 of its UTF-8 bytes, and the
            // client version is the assembly version prefixed with U, e.g. U1.2.3.4.
            HttpClientHelper.DeviceId = LauncherUtil.GetDeviceId();
            HttpClientHelper.DeviceType = Convert.ToBase64String(Encoding.UTF8.GetBytes(Environment.OSVersion.ToString()));
            HttpClientHelper.ClientVersion = "U" + Assembly.GetExecutingAssembly().GetName().Version.ToString();
        }

        public void StartUpdate()
        {
            // CompareExchange writes 1 only if the flag was 0 and returns the prior value. A
            // nonzero result means another check holds the flag, so this call returns without
            // doing anything.
            var originalValue = Interlocked.CompareExchange(ref _checkingUpdate, 1, 0);
            if (originalValue != 0)
            {
                return;
            }
            // Any exception from the check is logged here rather than escaping into the timer
            // callback.
            try
            {
                CheckUpdate();
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }
            finally
            {
                // Released in finally, so a throwing check still frees the flag for the next tick.
                Thread.VolatileWrite(ref _checkingUpdate, 0);
            }
        }

        public void Start()
        {
            // A due time of 0 runs the first check immediately, then repeats every 1,800,000 ms
            // (30 minutes). Calling Start again restarts that schedule.
            _checkUpdateTimer.Change(0, 1800*1000);
        }


        /// <summary>
        /// Only a Success result leads to process supervision. Failed and ClientVersionLocking
        /// leave running processes untouched.
        /// </summary>
        private void CheckUpdate()
        {
            var updateResult = Update();
            if (updateResult == UpdateResult.Success)
            {
                // _taskUpdateKey was filled by CanUpdate during the Update call just above.
                TaskUpdateKey = _taskUpdateKey;
                var osVersion = LauncherUtil.GetOSVersion();
                // On XP or older systems it logs and stops before starting or killing any process.
                if (osVersion == OSVersion.PreWinXP || osVersion == OSVersion.WinXP)
                {
                    Logger.Log(string.Format("系统版本 {0} 过低", osVersion), true);
                    return;
                }
                // Processes are found by name and then filtered through LauncherUtil.CheckModule,
                // so only matching instances count.
                var runningProcesses = Process.GetProcessesByName("import_pyd");
                var clientRunningProcess = new List<Process>();
                foreach (var process in runningProcesses)
                {
                    if (LauncherUtil.CheckModule(process))
                    {
                        clientRunningProcess.Add(process);
                    }
                }
                // With two or more matches, the first in enumeration order is kept and the rest
                // are killed. A kill that throws is logged and reported, and the loop carries on
                // with the next one.
                if (clientRunningProcess.Count > 1)
                {
                    var toKillProcess = clientRunningProcess.Skip(1).ToList();
                    foreach (var process in toKillProcess)
                    {
                        try
                        {
                            process.Kill();
                        }
                        catch (Exception ex)
                        {
                            var errormsg = "结束多余的任务进程失败：" + ex;
                            Logger.Log(errormsg, true);
                            Report.ReportException(errormsg);
                        }
                    }
                }
                else if (clientRunningProcess.Count == 0)
                {
                    // When no matching process runs, import_pyd.exe is started from the
                    // application base directory with no arguments.
                    var startupInfo = new ProcessStartInfo
                    {
                        Arguments = "",
                        FileName = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "import_pyd.exe")
                    };
                    Logger.Log("StartTask. Arguments: " + startupInfo.Arguments, true);
                    Process.Start(startupInfo);
                }
            }
        }

        /// <summary>
        /// CanUpdate yields ClientVersionLocking when the server answers but auto start is off or
        /// the version check does not pass.
        /// </summary>
        private enum UpdateResult
        {
            Success,
            Failed,
            ClientVersionLocking
        }

        /// <summary>
        /// Returns at the first failure, logging the result on every exit. Success covers three
        /// cases: files were installed, files were handed to Launcher.StartUpdate, or nothing
        /// needed updating.
        /// </summary>
        private UpdateResult Update()
        {
            Logger.Log("Begin Update.", true);
            var updateResult = UpdateResult.Success;
           
            ConfigManager.ResetPrefixUrl();
            // The out value from CanUpdate becomes this method's return. It is Failed if the
            // bootstrap request failed and ClientVersionLocking if the version gate was not
            // passed.
            if (!CanUpdate(out updateResult))
            {
                Logger.Log(string.Format("End Update. result: {0}", updateResult), true);
                return updateResult;
            }

            var getUpdateResult = HttpClientHelper.GetWithAutoSwitchPrefix<BaseModel<AssemblyInfo[]>>(
                    "api/common/getupdateassemblies");
            if (getUpdateResult != null && getUpdateResult.IsSuccess)
            {
                var data = getUpdateResult.Data;
                var updateList = new List<AssemblyInfo>();
                var baseDirectory = AppDomain.CurrentDomain.BaseDirectory;
                // Downloads land in UpdateCache under the base directory and are later copied to
                // the same relative name under the base directory.
                var updateCacheDirectory = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "UpdateCache");
                Logger.Log("UpdateAssemblies Count: " + data.Length, true);
                foreach (var info in data)
                {
                    // Each server name must resolve inside both directories. A rooted name, or one
                    // whose .. segments climb out, is skipped instead of being written.
                    if (!IsInsideDirectory(baseDirectory, info.Name) || !IsInsideDirectory(updateCacheDirectory, info.Name))
                    {
                        Logger.Log("Update File Name out of directory, skipped: " + info.Name, true);
                        continue;
                    }
                    var destFile = Path.Combine(baseDirectory, info.Name);
                    Logger.Log("Current Update File: " + info.Name + " Md5: " + info.Md5, true);
                    var currentMd5 = "";
                    if (File.Exists(destFile))
                    {
                        currentMd5 = LauncherUtil.GetFileMd5(destFile);
                        Logger.Log("Current File: " + destFile + " Md5: " + currentMd5, true);
                    }

                    // Digests are compared ignoring case, so upper- and lower-case hex match. A
                    // file that does not exist locally keeps currentMd5 empty and is compared
                    // against the server digest as-is.
                    if (!string.Equals(currentMd5, info.Md5, StringComparison.OrdinalIgnoreCase))
                    {
                        updateList.Add(info);
                    }
                }
                // Becomes true only when at least one queued file is not an UpdateLive file. If
                // the list is empty or holds only UpdateLive files, the cache is cleared and
                // Success is returned.
                var success = false;
                foreach (var resultData in updateList)
                {
                    var destFile = Path.Combine(updateCacheDirectory, resultData.Name);
                    var finalDestFile = Path.Combine(baseDirectory, resultData.Name);
                    if (!Directory.Exists(updateCacheDirectory))
                    {
                        Logger.Log("Begin Directory.CreateDirectory. updateCacheDirectory: " + updateCacheDirectory, true);
                        Directory.CreateDirectory(updateCacheDirectory);
                        Logger.Log("End Directory.CreateDirectory. updateCacheDirectory: " + updateCacheDirectory, true);
                    }
                    Logger.Log("Client. Downloading File " + resultData.Name + ".", true);
                    // A single failed download aborts the whole update with Failed. Files already
                    // downloaded stay in the cache folder.
                    if (!LauncherUtil.DownloadUpdateFile(resultData.Url, resultData.Name, destFile))
                    {
                        updateResult = UpdateResult.Failed;
                        Logger.Log(string.Format("End Update. result: {0}", updateResult), true);
                        return updateResult;
                    }
                    // UpdateLive.exe and UpdateLive.Launcher.* are verified and copied right after
                    // download. The later install loop skips them, so this is the only place they
                    // reach the base directory.
                    if ((string.Equals(resultData.Name, "UpdateLive.exe", StringComparison.OrdinalIgnoreCase)) || string.Equals(Path.GetFileNameWithoutExtension(resultData.Name), "UpdateLive.Launcher", StringComparison.OrdinalIgnoreCase))
                    {
                        Logger.Log("It's Update. Name: " + resultData.Name, true);
                        var updateMd5 = LauncherUtil.GetFileMd5(destFile);
                        Logger.Log("Update File: " + destFile + " Md5: " + updateMd5, true);
                        if (!string.Equals(resultData.Md5, updateMd5, StringComparison.OrdinalIgnoreCase))
                        {
                            Logger.Log("item.Md5 != md5", true);
                            File.Delete(destFile);
                            updateResult = UpdateResult.Failed;
                            Logger.Log(string.Format("End Update. result: {0}", updateResult), true);
                            return updateResult;
                        }
                        // Allows up to 20 copy attempts 500 ms apart, calling KillUpdateProcess
                        // after each failure. Twenty failures therefore take about 10 seconds of
                        // sleeping.
                        var retryCount = 20;
                        while (retryCount > 0)
                        {
                            try
                            {
                                Logger.Log("File.Copy. source: " + destFile + " dest: " + finalDestFile, true);
                                File.Copy(destFile, finalDestFile, true);
                                break;
                            }
                            catch (Exception ex)
                            {
                                Logger.Log(string.Format("File.Copy. Exception: {0} retryCount: {1}", ex.Message, retryCount), true);
                                retryCount--;
                                Thread.Sleep(500);
                                KillUpdateProcess();
                            }
                        }
                        Logger.Log("Delete Update Cache File. fileName: " + destFile, true);
                        // The cached copy is deleted whether or not the copy succeeded.
                        File.Delete(destFile);
                        // retryCount reaches 0 only when all 20 attempts threw; a successful copy
                        // breaks out with it still above 0.
                        if (retryCount == 0)
                        {
                            updateResult = UpdateResult.Failed;
                            Logger.Log(string.Format("End Update. result: {0} retryCount: {1}", updateResult, retryCount), true);
                            return updateResult;
                        }
                    }
                    else
                    {
                        success = true;
                    }
                }

                if (success)
                {
                    Logger.Log(string.Format("End Update. result: {0}", updateResult), true);
                    var toCopyFiles = new List<AssemblyInfo>();
                    // If any queued file is not in SysParam.UpdateTaskRelevantFiles, related
                    // processes are stopped and those files are copied here. Relevant files are
                    // collected for Launcher.StartUpdate instead. If every file is relevant, all
                    // of them go to StartUpdate and nothing is killed.
                    if ((updateList.Any(p => !SysParam.UpdateTaskRelevantFiles.Any(q => LauncherUtil.AreFileNameEquals(q, p.Name)))))
                    {
                        Logger.Log("Begin kill task relevant processes.", true);
                        var msg = "";
                        // If the processes cannot be stopped, nothing is copied; the failure is
                        // reported and Failed is returned.
                        if (!Launcher.KillTaskRelevantProcesses(out msg))
                        {
                            Report.ReportException(msg);
                            updateResult = UpdateResult.Failed;
                            Logger.Log(string.Format("End Update. result: {0} KillTaskRelevantProcesses: {1}", updateResult, msg), true);
                            return updateResult;
                        }
                        foreach (var item in updateList)
                        {
                            // Relevant files are set aside for the handoff below instead of being
                            // copied here.
                            if (SysParam.UpdateTaskRelevantFiles.Any(p => LauncherUtil.AreFileNameEquals(item.Name, p)))
                            {
                                toCopyFiles.Add(item);
                                Logger.Log("item.Name is " + item.Name + ", skipped.", true);
                                continue;
                            }
                            if ((string.Equals(item.Name, "UpdateLive.exe", StringComparison.OrdinalIgnoreCase)) || string.Equals(Path.GetFileNameWithoutExtension(item.Name), "UpdateLive.Launcher", StringComparison.OrdinalIgnoreCase))
                            {
                                Logger.Log("item.Name is " + item.Name + ", skipped.", true);
                                continue;
                            }
                            // Same limit of 20 attempts 500 ms apart as above, but no process is
                            // killed between attempts.
                            var retryCount = 20;
                            var updateFile = Path.Combine(updateCacheDirectory, item.Name);
                            // A queued file missing from the cache fails the update. This can
                            // happen when every earlier download succeeded but the file was
                            // removed afterwards.
                            if (File.Exists(updateFile))
                            {
                                var md5 = LauncherUtil.GetFileMd5(updateFile);
                                Logger.Log("Update File: " + updateFile + " Md5: " + md5, true);
                                // The downloaded file must match the server MD5 before it may
                                // overwrite the installed copy.
                                if (!string.Equals(item.Md5, md5, StringComparison.OrdinalIgnoreCase))
                                {
                                    Logger.Log("item.Md5 != md5", true);
                                    Logger.Log("Client. End Update. success: False", true);
                                    updateResult = UpdateResult.Failed;
                                    Logger.Log(string.Format("End Update. result: {0}", updateResult), true);
                                    return updateResult;
                                }
                                while (retryCount > 0)
                                {
                                    try
                                    {
                                        var finalDestFile = Path.Combine(baseDirectory, item.Name);
                                        var finalDestDir = Path.GetDirectoryName(finalDestFile);
                                        // Creates nested target folders, so a name like sub\a.dll
                                        // can be installed into a folder that does not exist yet.
                                        if (!Directory.Exists(finalDestDir))
                                        {
                                            Directory.CreateDirectory(finalDestDir);
                                        }

                                        Logger.Log("Begin File.Copy. source: " + updateFile + " dest: " + finalDestFile, true);
                                        File.Copy(updateFile, finalDestFile, true);
                                        Logger.Log("End File.Copy. source: " + updateFile + " dest: " + finalDestFile, true);
                                        break;
                                    }
                                    catch (Exception ex)
                                    {
                                        Logger.Log(string.Format("File.Copy. Exception: {0} retryCount: {1}", ex.Message, retryCount), true);
                                        retryCount--;
                                        Thread.Sleep(500);
                                    }
                                }

                                // A successful copy leaves retryCount above 0 and moves to the
                                // next file. Falling through to the lines below means all 20
                                // attempts failed.
                                if (retryCount > 0)
                                {
                                    continue;
                                }
                            }
                            else
                            {
                                updateResult = UpdateResult.Failed;
                                Logger.Log(string.Format("End Update. result: {0} 更新文件 {1} 不存在！", updateResult, item.Name), true);
                                return updateResult;
                            }
                            updateResult = UpdateResult.Failed;
                            Logger.Log(string.Format("End Update. result: {0} retryCount: {1}", updateResult, retryCount), true);
                            return updateResult;
                        }
                    }
                    else
                    {
                        toCopyFiles.AddRange(updateList);
                    }
                    // The relevant files are handed to Launcher.StartUpdate as a joined string,
                    // and the cache folder is left in place for that path. With nothing to hand
                    // off, the cache is deleted.
                    if (toCopyFiles.Count > 0)
                    {
                        var updateData = GetUpdateData(toCopyFiles);
                        var msg = "";
                        if (!Launcher.StartUpdate(updateData, out msg))
                        {
                            Report.ReportException(msg);
                            updateResult = UpdateResult.Failed;
                            Logger.Log(string.Format("End Update. result: {0} StartUpdate: {1}", updateResult, msg), true);
                            return updateResult;
                        }
                    }
                    else
                    {
                        ClearCacheDirectory(updateCacheDirectory);
                    }
                }
                else
                {
                    ClearCacheDirectory(updateCacheDirectory);
                }
            }
            else
            {
                Logger.Log("GetUpdateAssemblies Failed.", true);
                updateResult = UpdateResult.Failed;
                Logger.Log(string.Format("End Update. result: {0}", updateResult), true);
                return updateResult;
            }
            Logger.Log(string.Format("End Update. result: {0}", updateResult), true);
            return updateResult;
        }
        private string _taskUpdateKey;

        private bool CanUpdate(out UpdateResult result)
        {
            // Cleared first so that a failed bootstrap does not leave a key from an earlier check.
            _taskUpdateKey = "";
            var bootstrapResult = HttpClientHelper.GetWithAutoSwitchPrefix<BaseModel<BootstrapModel>>(
                "api/common/bootstrap");
            if (bootstrapResult != null && bootstrapResult.IsSuccess)
            {
                result = UpdateResult.ClientVersionLocking;
                var bootstrapModel = bootstrapResult.Data;
                _taskUpdateKey = bootstrapModel.UpdateTaskKey;
                if (bootstrapModel.ClientAutoStart)
                {
                    var updateTaskVersion = bootstrapModel.UpdateTaskVersion;
                    if (!string.IsNullOrEmpty(updateTaskVersion))
                    {
                        // new Version throws on a malformed string; the exception propagates up to
                        // StartUpdate's catch, which logs it.
                        var taskVersion = new Version(updateTaskVersion);
                        Logger.Log("ClientVersionFromServer: " + updateTaskVersion, true);
                        if (Launcher.UpdateTaskVersion <= taskVersion)
                        {
                            // Auto start is registered only when the version gate passes, before
                            // any file is downloaded.
                            Launcher.RegisterAutoStart();
                            result = UpdateResult.Success;
                        }
                    }
                }
                if (result == UpdateResult.ClientVersionLocking)
                {
                    return false;
                }
            }
            else
            {
                Logger.Log("Bootstrap Failed.", true);
                result = UpdateResult.Failed;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Appending the separator to root stops a sibling such as C:\AppOther from matching
        /// C:\App. For example, with C:\App, the name ..\x.dll resolves to C:\x.dll and returns
        /// false, while sub\a.dll resolves to C:\App\sub\a.dll and returns true.
        /// </summary>
        private static bool IsInsideDirectory(string directory, string name)
        {
            if (string.IsNullOrEmpty(name) || Path.IsPathRooted(name))
            {
                return false;
            }
            var root = Path.GetFullPath(directory);
            if (!root.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                root += Path.DirectorySeparatorChar;
            }
            var fullPath = Path.GetFullPath(Path.Combine(root, name));
            return fullPath.StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }

        private static string GetUpdateData(List<AssemblyInfo> updateList)
        {
            // Names and digests alternate in one pipe-separated string. For example, a.dll with
            // digest d1 and b.dll with digest d2 become a.dll|d1|b.dll|d2.
            return string.Join("|", updateList.Select(p => p.Name + "|" + p.Md5));
        }

        /// <summary>
        /// A failed delete is only logged, so a locked cache folder never fails the update.
        /// </summary>
        private static void ClearCacheDirectory(string cacheDirectory)
        {
            try
            {
                if (Directory.Exists(cacheDirectory))
                {
                    Logger.Log("Begin Directory.Delete.", true);
                    Directory.Delete(cacheDirectory, true);
                    Logger.Log("End Directory.Delete.", true);
                }
            }
            catch (Exception ex)
            {
                Logger.Log("Directory.Delete. Exception: " + ex.Message, true);
            }
        }

        /// <summary>
        /// Only UpdateLive processes that pass CheckModule are killed. The method returns false at
        /// the first kill that throws, leaving any later processes running; Update ignores this
        /// return value and simply retries the copy.
        /// </summary>
        public static bool KillUpdateProcess()
        {
            Logger.Log("Begin KillUpdateProcess.", true);
            var updateLiveProcesses = Process.GetProcessesByName("UpdateLive");
            foreach (var process in updateLiveProcesses)
            {
                if (LauncherUtil.CheckModule(process))
                {
                    try
                    {
                        Logger.Log("Begin Kill UpdateLive Process.", true);
                        process.Kill();
                        Logger.Log("End Kill UpdateLive Process.", true);
                    }
                    catch (Exception ex)
                    {
                        var message = "Kill UpdateLive Process Failed. Exception: " + ex.Message;
                        Report.ReportExceptionAsync(message);
                        Logger.Log(message, true);
                        return false;
                    }
                }
            }
            return true;
        }
    }
}
