/*
 * Brings the client's files in line with the server's list. UpdateInternal fetches the list, marks
 * every file whose local MD5 differs, deletes the .dll twins of listed .data files and downloads
 * changed files into the UpdateCacheClient folder. It then takes one of three paths: it copies the
 * files into place itself; it hands them to UpdateLive.exe and shuts the launcher down; or, when
 * only updater files changed, it asks the update service to start. The static _IsCheckUpdate flag
 * keeps one check running at a time, and CombineWithinDirectory vets every server-supplied name
 * before it is used as a path.
 */
namespace LandaNix
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Threading;
    using System.Windows;
    using LandaNix.Model;
    using LandaNix.CommandLineParser;

    public static class UpdateHelper
    {
        /// <summary>
        /// 0 when idle and 1 while a check runs; it is set and cleared only through Update.
        /// </summary>
        private static int _IsCheckUpdate;

        public static void Update(
            bool isStartup,
            bool force,
            Func<bool> canUpdateCallback,
            Action completeCallback,
            Action<int, int> updateProgressCallback
        )
        {
            // A call made while another check is running returns at once without running
            // completeCallback.
            if (Interlocked.CompareExchange(ref _IsCheckUpdate, 1, 0) != 0)
            {
                return;
            }

            try
            {
                UpdateInternal(isStartup, force, canUpdateCallback, updateProgressCallback);
            }
            finally
            {
                // The flag is cleared even when UpdateInternal throws; the exception then leaves
                // Update and completeCallback is skipped.
                Thread.VolatileWrite(ref _IsCheckUpdate, 0);
            }
            
            try
            {
                if (completeCallback != null)
                    completeCallback();
            }
            catch (Exception e)
            {
                // A failing completion callback is logged and swallowed, so it never reaches the
                // caller.
                Logger.LogException(e);
            }
        }

        static void UpdateInternal(
            bool isStartup,
            bool force,
            Func<bool> canUpdateCallback,
            Action<int, int> updateProgressCallback)
        {
            string baseDirectory = AppDomain.CurrentDomain.BaseDirectory;
            var result = ServiceLogin.GetUpdateAssemblies();

            // A failed list request, including the int.MinValue model GetUpdateAssemblies returns
            // for no reply, aborts the whole update with an exception.
            if (!result.IsSuccess)
            {
                throw new Exception("获取更新信息失败！" + result.Msg);
            }

            List<AssemblyInfo> updateAssemblies = result.Data;

            // Kept on Launcher even if the later steps fail.
            Launcher.UpdateAssemblyList = updateAssemblies;

            string updateCacheDirectory = Path.Combine(baseDirectory, "UpdateCacheClient");

            List<AssemblyInfo> needUpdateAssemblies = new List<AssemblyInfo>();

            Logger.Log("Client. UpdateAssemblies Count: " + updateAssemblies.Count, true);

            foreach (AssemblyInfo item in updateAssemblies)
            {
                string localFile = CombineWithinDirectory(baseDirectory, item.Name);

                Logger.Log("Client. Current Update File: " + item.Name +
                    " Md5: " + item.Md5, true);

                // A missing local file keeps md5 empty, so it is listed whenever the server's hash
                // is non-empty; the comparison ignores letter case.
                string md5 = "";
                if (File.Exists(localFile))
                {
                    md5 = LauncherUtil.GetFileMd5(localFile);

                    Logger.Log("Client. Current File: " + localFile + " Md5: " + md5, true);
                }

                if (!string.Equals(md5, item.Md5, StringComparison.OrdinalIgnoreCase))
                {
                    needUpdateAssemblies.Add(item);
                }
            }

            Logger.Log("Begin clear .dll", true);

            int deleteCount = 0;

            // Runs over the full server list, not only the changed files: for each listed .data
            // file, the same-named .dll in the base folder is deleted, e.g. Foo.data removes
            // Foo.dll. Names whose base is Launcher are never touched, and a failed delete is
            // reported and logged but does not stop the update.
            foreach (AssemblyInfo item in updateAssemblies)
            {
                if (string.Equals(Path.GetFileNameWithoutExtension(item.Name), "Launcher", StringComparison.OrdinalIgnoreCase))
                {
                    Logger.Log("Skip " + item.Name + ".", true);

                    continue;
                }

                if (item.Name.EndsWith(".data", StringComparison.OrdinalIgnoreCase))
                {
                    string dllFileName = Path.GetFileNameWithoutExtension(item.Name) + ".dll";
                    try
                    {
                        string fileToDelete = Path.Combine(baseDirectory, dllFileName);
                        File.Delete(fileToDelete);

                        ++deleteCount;

                        Logger.Log("Delete " + fileToDelete + " succeed.", true);
                    }
                    catch (Exception e)
                    {
                        string errorInfo = "Delete " + dllFileName + " failed. " + e.Message;
                        Report.ReportExceptionAsync(errorInfo);
                        Logger.Log(errorInfo, true);
                    }
                }
            }

            Logger.Log(string.Format("End clear .dll. count: {0}", deleteCount), true);

            // When nothing changed there is no download and no progress report, and the completion
            // path in Update still runs.
            if (needUpdateAssemblies.Count == 0)
                return;

            // Progress reports 1 before the loop and then ++index per file, so three files report
            // 1/3, 1/3, 2/3, 3/3.
            if (updateProgressCallback != null) updateProgressCallback(1, needUpdateAssemblies.Count);

            // Flat list of name, hash, name, hash for every changed file except the updater's own
            // files; it is later joined with | into the /UpdateData argument, e.g.
            // a.dll|h1|b.dll|h2.
            List<string> updateDataList = new List<string>();

            int index = 0;
            bool hasUpdate = false;
            foreach (AssemblyInfo item in needUpdateAssemblies)
            {
                if (!string.Equals(item.Name, "UpdateLive.exe", StringComparison.OrdinalIgnoreCase) &&
                    !string.Equals(Path.GetFileNameWithoutExtension(item.Name), "UpdateLive.Launcher", StringComparison.OrdinalIgnoreCase))
                {
                    updateDataList.Add(item.Name);
                    updateDataList.Add(item.Md5);
                }

                if (updateProgressCallback != null) updateProgressCallback(++index, needUpdateAssemblies.Count);

                string destFileName = CombineWithinDirectory(baseDirectory, item.Name);
                string updateTempFile = CombineWithinDirectory(updateCacheDirectory, item.Name);
                if (!Directory.Exists(updateCacheDirectory))
                {
                    Logger.Log("Client. Begin Directory.CreateDirectory. updateCacheDirectory: " + updateCacheDirectory, true);
                    Directory.CreateDirectory(updateCacheDirectory);
                    Logger.Log("Client. End Directory.CreateDirectory. updateCacheDirectory: " + updateCacheDirectory, true);
                }
                Logger.Log("Client. Downloading File " + item.Name + ".", true);
                if (!LauncherUtil.DownloadUpdateFile(item.Url, item.Name, updateTempFile))
                {
                    throw new Exception("更新文件 " + item.Name + " 下载失败！");
                }

                // Updater files are verified and copied into the base folder at once, before any
                // decision about the other files; a hash mismatch deletes the download and aborts.
                if (string.Equals(item.Name, "UpdateLive.exe", StringComparison.OrdinalIgnoreCase) ||
                    string.Equals(Path.GetFileNameWithoutExtension(item.Name), "UpdateLive.Launcher", StringComparison.OrdinalIgnoreCase))
                {
                    Logger.Log("It's Update. Name: " + item.Name, true);

                    string updateMd5 = LauncherUtil.GetFileMd5(updateTempFile);
                    Logger.Log("Update File: " + updateTempFile + " Md5: " + updateMd5, true);
                    if (!string.Equals(item.Md5, updateMd5, StringComparison.OrdinalIgnoreCase))
                    {
                        Logger.Log("item.Md5 != md5", true);
                        File.Delete(updateTempFile);
                        throw new Exception("更新文件 " + item.Name + " Md5 校验失败！");
                    }

                    // Up to 20 tries, 500 ms apart, with Launcher.KillUpdate called after each
                    // failure; when all fail, the download is deleted and the update aborts.
                    int retryCount = 20;
                    while (retryCount > 0)
                    {
                        try
                        {
                            Logger.Log("File.Copy. source: " + updateTempFile + " dest: " + destFileName, true);
                            File.Copy(updateTempFile, destFileName, true);
                            break;
                        }
                        catch (Exception e)
                        {
                            Logger.Log(string.Format("File.Copy. Exception: {0} retryCount: {1}", e.Message, retryCount), true);
                            --retryCount;

                            Thread.Sleep(500);

                            Launcher.KillUpdate();
                        }
                    }

                    Logger.Log("Delete Update Cache File. fileName: " + updateTempFile, true);
                    File.Delete(updateTempFile);
                    if (retryCount <= 0)
                    {
                        throw new Exception("更新文件 " + item.Name + " 替换失败！");
                    }
                }
                else
                {
                    // Any other changed file stays in the cache for one of the install paths
                    // below.
                    hasUpdate = true;
                }
            }

            Logger.Log(string.Format("download complete. hasUpdate: {0}", hasUpdate), true);

            if (hasUpdate)
            {
                // During a normal run without force, canUpdateCallback may veto; the downloads
                // then stay in the cache folder for a later pass.
                if (!isStartup &&
                    !force &&
                    !canUpdateCallback())
                {
                    Logger.Log("!isStartup && !force && !CanUpdate(). return.", true);
                    return;
                }

                // && binds tighter than ||, so each file passes when it is Main.dll or appears in
                // neither SysParam.CommonFiles nor SysParam.ClientFiles. If every changed file
                // passes, the launcher can copy them itself; a single changed file found in either
                // list, other than Main.dll, sends the work to the external updater. Example:
                // changes {Main.dll, X.dll} with X.dll in ClientFiles make All return false, so
                // shouldStartUpdate is true.
                bool shouldStartUpdate = !needUpdateAssemblies.All(p => LauncherUtil.AreFileNameEquals(p.Name, "Main.dll") ||
                   !SysParam.CommonFiles.Any(q => LauncherUtil.AreFileNameEquals(q, p.Name)) &&
                    !SysParam.ClientFiles.Any(q => LauncherUtil.AreFileNameEquals(q, p.Name)));

                // Outside startup the external updater is always used, so in-process copying
                // happens only when isStartup is true.
                shouldStartUpdate = shouldStartUpdate || !isStartup;

                Logger.Log(string.Format("shouldStartUpdate: {0}", shouldStartUpdate), true);

                if (!shouldStartUpdate)
                {
                    foreach (AssemblyInfo item in needUpdateAssemblies)
                    {
                        if (string.Equals(item.Name, "UpdateLive.exe", StringComparison.OrdinalIgnoreCase) ||
                            string.Equals(Path.GetFileNameWithoutExtension(item.Name), "UpdateLive.Launcher", StringComparison.OrdinalIgnoreCase))
                        {
                            Logger.Log("item.Name is " + item.Name + ", skipped.", true);
                            continue;
                        }

                        // Here each file must still be in the cache with the expected hash, or the
                        // update aborts; the copy retries 20 times at 500 ms without calling
                        // Launcher.KillUpdate.
                        int retryCount = 20;
                        string updateTempFile = CombineWithinDirectory(updateCacheDirectory, item.Name);
                        if (File.Exists(updateTempFile))
                        {
                            string md5 = LauncherUtil.GetFileMd5(updateTempFile);
                            Logger.Log("Update File: " + updateTempFile + " Md5: " + md5, true);
                            if (!string.Equals(item.Md5, md5, StringComparison.OrdinalIgnoreCase))
                            {
                                Logger.Log("item.Md5 != md5", true);
                                Logger.Log("Client. End Update. success: False", true);
                                throw new Exception("更新文件 " + item.Name + " Md5 校验失败！");
                            }
                            else
                            {
                                while (retryCount > 0)
                                {
                                    try
                                    {
                                        string destFileName = CombineWithinDirectory(baseDirectory, item.Name);
                                        Logger.Log("Begin File.Copy. source: " + updateTempFile + " dest: " + destFileName, true);

                                        File.Copy(updateTempFile, destFileName, true);

                                        Logger.Log("End File.Copy. source: " + updateTempFile + " dest: " + destFileName, true);
                                        break;
                                    }
                                    catch (Exception e)
                                    {
                                        Logger.Log(string.Format("File.Copy. Exception: {0} retryCount: {1}", e.Message, retryCount), true);
                                        --retryCount;

                                        Thread.Sleep(500);
                                    }
                                }

                                // retryCount is 0 only when all 20 copies failed, since a success
                                // breaks out with at least 1 left; the remaining files are then
                                // left to the external updater.
                                if (retryCount <= 0)
                                {
                                    shouldStartUpdate = true;
                                    break;
                                }
                            }
                        }
                        else
                        {
                            string info = "更新文件 " + item.Name + " 不存在！";
                            Logger.Log(info, true);

                            Logger.Log("Client. End Update. success: False", true);

                            throw new Exception(info);
                        }
                    }
                    // Every file was copied in place: the cache is removed and the version used by
                    // HttpClientHelper is raised to the server's, without restarting.
                    if (!shouldStartUpdate)
                    {
                        Logger.Log("End Update. !shouldStartUpdate.", true);
                        ClearCacheDirectory(updateCacheDirectory);
                        Launcher.ClientVersion = Launcher.ClientVersionFromServer;
                        HttpClientHelper.ClientVersion = Launcher.ClientVersion.ToString();
                        Logger.Log("HttpClientHelper.ClientVersion: " + HttpClientHelper.ClientVersion, true);

                        return;
                    }
                }

                try
                {
                    // Reached when the external updater is needed. It gets the changed file list
                    // and the relative cache folder name, and the launcher shuts down right after
                    // starting it.
                    string updateExe = Path.Combine(baseDirectory, "UpdateLive.exe");

                    List<string> arguments = new List<string>();

                    arguments.Add("/" + UpdatedSwitch.Switch.Name);

                    if (Launcher.CurrentWindow != null && Launcher.CurrentWindow.Visibility == Visibility.Hidden)
                    {
                        arguments.Add("/" + RestartedSwitch.Switch.Name);
                    }

                    if (LoggedSwitch.Switch.HasValueAdded || ConfigManager.Debug)
                    {
                        arguments.Add("/" + LoggedSwitch.Switch.Name);
                    }
                    arguments.Add("/" + UpdateDataSwitch.Switch.Name + ":" + string.Join("|", updateDataList));
                    arguments.Add("/" + UpdateCacheDirSwitch.Switch.Name + ":UpdateCacheClient");


                    ProcessStartInfo startInfo = new ProcessStartInfo();
                    startInfo.Arguments = string.Join(" ", arguments);
                    startInfo.FileName = updateExe;

                    var reportInfo = "StartUpdate. Arguments: " + startInfo.Arguments;

                    Report.ReportInfo(reportInfo, 2000);
                    Logger.Log(reportInfo, true);

                    Process.Start(startInfo);

                    Launcher.Shutdown();
                }
                catch (Exception e)
                {
                    // A failure to start the updater is only logged; the launcher then keeps
                    // running with the new files still in the cache.
                    Logger.Log("StartUpdate. Exception: " + e.Message, true);
                }
            }
            else
            {
                // Only updater files changed: the cache is cleared, and the update service is
                // checked and sent Start.
                ClearCacheDirectory(updateCacheDirectory);

                Launcher.CheckUpdateServiceStarted();

                Launcher.SendMessageToUpdateServiceAsync("Start");
            }
        }

        /// <summary>
        /// Throws unless name resolves inside directory. A separator is appended so the prefix test
        /// works per folder: with C:\App and name ..\AppX\a.dll, the full path C:\AppX\a.dll does
        /// not start with C:\App\ and is refused, while sub\a.dll passes. The returned path is the
        /// plain combination, not the normalized one.
        /// </summary>
        static string CombineWithinDirectory(string directory, string name)
        {
            string root = Path.GetFullPath(directory);
            if (!root.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                root += Path.DirectorySeparatorChar;
            }

            string fullPath = Path.GetFullPath(Path.Combine(root, name));
            if (!fullPath.StartsWith(root, StringComparison.OrdinalIgnoreCase))
            {
                throw new Exception("更新文件 " + name + " 路径无效！");
            }

            return Path.Combine(directory, name);
        }

        /// <summary>
        /// Recursive delete whose failures are only logged, so a locked cache never aborts the
        /// update.
        /// </summary>
        static void ClearCacheDirectory(string cacheDirectory)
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
            catch (Exception e)
            {
                Logger.Log("Directory.Delete. Exception: " + e.Message, true);
            }
        }
    }
}
