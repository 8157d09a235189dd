/*
 * Runs UpdateTask.exe as a real process in a fresh temporary folder against its own ToolApiServer,
 * which serves update files from a separate files folder. The constructor copies the program, its
 * helpers and a config rewritten to this server's port; xUnit builds a new instance per test, so
 * each test gets its own folder and server. The tests poll for files appearing in the app folder,
 * the task's log and the args logs named after import_pyd and UpdateLive, then check what was
 * copied, cached or left alone.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Xunit;

namespace LandaNix.Tests
{
    /// <summary>
    /// Runs UpdateTask.exe /l as its own process in a folder of its own against the server stand-in.
    /// </summary>
    public class UpdateTaskTests : IDisposable
    {
        /// <summary>
        /// Differs from ServerFixture's 18080 so this server and the shared one can listen at once.
        /// </summary>
        private const int Port = 18081;
        private readonly string _root = Path.Combine(Path.GetTempPath(), "UpdateTaskTests-" + Guid.NewGuid().ToString("N"));
        private readonly string _appDir;
        private readonly string _filesDir;
        private readonly ToolApiServer _server = new ToolApiServer(Port);

        public UpdateTaskTests()
        {
            _appDir = Directory.CreateDirectory(Path.Combine(_root, "app")).FullName;
            _filesDir = Directory.CreateDirectory(Path.Combine(_root, "files")).FullName;
            string baseDir = AppDomain.CurrentDomain.BaseDirectory;
            foreach (var name in new[] { "UpdateTask.exe", "LandaNix.Common.dll", "Newtonsoft.Json.dll", "UpdateLive.exe", "import_pyd.exe" })
            {
                File.Copy(Path.Combine(baseDir, name), Path.Combine(_appDir, name));
            }
            // Replacing ":18080/" in the shipped config points the copied UpdateTask at this
            // test's server.
            File.WriteAllText(Path.Combine(_appDir, "LandaNix.exe.config"), File.ReadAllText(Path.Combine(baseDir, "LandaNix.exe.config")).Replace(":18080/", ":" + Port + "/"));
            _server.FilesDirectory = _filesDir;
            _server.Start();
        }

        public void Dispose()
        {
            _server.Dispose();
            // Failures to delete the folder are ignored so Dispose does not throw.
            try { Directory.Delete(_root, true); } catch (Exception) { }
        }

        [Fact]
        public void UpdateCopiesChangedFilesStartsTheTaskAndHandsItsOwnFilesToUpdateLive()
        {
            // The app folder holds an old data.txt; the server offers a new one and a file in a
            // subfolder, so the run must overwrite one file and create a folder.
            File.WriteAllText(Path.Combine(_appDir, "data.txt"), "old");
            File.WriteAllText(Path.Combine(_filesDir, "data.txt"), "new");
            Directory.CreateDirectory(Path.Combine(_filesDir, "sub"));
            File.WriteAllText(Path.Combine(_filesDir, "sub", "more.txt"), "more");

            using (var process = Start())
            {
                try
                {
                    Assert.True(WaitFor(() => File.Exists(Path.Combine(_appDir, "import_pyd.args.log"))), Log());
                }
                finally
                {
                    // The run is killed once the marker shows up, or once the wait times out,
                    // rather than awaited.
                    process.Kill();
                    process.WaitForExit();
                }
            }
            Assert.Equal("new", File.ReadAllText(Path.Combine(_appDir, "data.txt")));
            Assert.Equal("more", File.ReadAllText(Path.Combine(_appDir, "sub", "more.txt")));
            Assert.False(Directory.Exists(Path.Combine(_appDir, "UpdateCache")));
            string log = Log();
            Assert.Contains("End Util.RegisterAutoStart(true). result: True", log);
            Assert.Contains("StartTask.", log);

            // A file that UpdateTask runs from is left in UpdateCache for UpdateLive.exe, and UpdateTask exits.
            File.WriteAllText(Path.Combine(_filesDir, "UpdateTask.exe.config"), "<configuration />");
            // This run must exit by itself within 60 seconds, after handing UpdateLive.exe /l and
            // /d with the file name and the MD5 of the served copy, joined by |.
            using (var process = Start())
            {
                Assert.True(process.WaitForExit(60000), Log());
            }
            string md5 = LauncherUtil.GetFileMd5(Path.Combine(_filesDir, "UpdateTask.exe.config"));
            Assert.Equal("/l /d:UpdateTask.exe.config|" + md5, File.ReadAllText(Path.Combine(_appDir, "UpdateLive.args.log")).Trim());
            Assert.True(File.Exists(Path.Combine(_appDir, "UpdateCache", "UpdateTask.exe.config")));
            Assert.False(File.Exists(Path.Combine(_appDir, "UpdateTask.exe.config")));
        }

        [Fact]
        public void NoUpdateWhenTheServerLocksTheVersion()
        {
            // With the server reporting this version, the log ends the update with
            // ClientVersionLocking, and neither the new data.txt nor an import_pyd run appears.
            _server.UpdateTaskVersion = "0.0.0.1";
            File.WriteAllText(Path.Combine(_filesDir, "data.txt"), "new");
            using (var process = Start())
            {
                try
                {
                    Assert.True(WaitFor(() => Log().Contains("End Update. result: ClientVersionLocking")), Log());
                }
                finally
                {
                    process.Kill();
                    process.WaitForExit();
                }
            }
            Assert.False(File.Exists(Path.Combine(_appDir, "data.txt")));
            Assert.False(File.Exists(Path.Combine(_appDir, "import_pyd.args.log")));
        }

        private Process Start()
        {
            // Mono.Runtime exists only under Mono, where the exe is run through the mono command;
            // the working directory lets its relative name resolve to the app folder.
            bool mono = Type.GetType("Mono.Runtime") != null;
            var info = new ProcessStartInfo
            {
                FileName = mono ? "mono" : Path.Combine(_appDir, "UpdateTask.exe"),
                Arguments = mono ? "UpdateTask.exe /l" : "/l",
                WorkingDirectory = _appDir,
                UseShellExecute = false
            };
            return Process.Start(info);
        }

        private string Log()
        {
            string file = Path.Combine(_appDir, "$UpdateTask.log");
            if (!File.Exists(file))
            {
                return "";
            }
            // Shared read, write and delete let the log be read while UpdateTask still holds it
            // open.
            using (var stream = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
            using (var reader = new StreamReader(stream))
            {
                return reader.ReadToEnd();
            }
        }

        private static bool WaitFor(Func<bool> condition)
        {
            // 600 tries 100 ms apart give about 60 seconds, the same limit as the WaitForExit
            // above.
            for (int i = 0; i < 600; i++)
            {
                if (condition())
                {
                    return true;
                }
                Thread.Sleep(100);
            }
            return false;
        }
    }
}
