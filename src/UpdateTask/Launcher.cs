/*
 * Runs a single-instance background process that hosts an UpdateService, answers requests on a
 * named pipe, and replaces itself with a fresh UpdateTask.exe shortly after each midnight. Launch
 * claims a named mutex, sets up logging and exit handlers, arms a one-shot restart timer, builds
 * the service, starts a long-running pipe listener, starts the service and then blocks. The pipe
 * listener reads the shared _UpdateService field, and its "Update" message leads to the service's
 * StartUpdate. StartUpdate hands work to UpdateLive.exe and ends this process.
 * KillTaskRelevantProcesses runs before every restart.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO.Pipes;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using LandaNix;
using LandaNix.CommandLineParser;

namespace UpdateTask
{
    /// <summary>
    ///     UpdateService的Launcher
    /// </summary>
    public static class Launcher
    {
        /// <summary>
        /// Created already owned. The restart timer disposes it just before starting the
        /// replacement process, so that process can claim the name instead of exiting at once.
        /// </summary>
        private static Mutex _Mutex; //用于查询是否是第一个 launcher 启动的进程。

        /// <summary>
        /// Launch waits on this event at its end, which keeps the process alive while the timer,
        /// pipe listener and service work on other threads.
        /// </summary>
        private static AutoResetEvent _AutoResetEvent;


        /// <summary>
        /// Armed once in Launch with no period, so it fires a single time per process.
        /// </summary>
        private static Timer _restartTimer;


        /// <summary>
        /// Stays null if the UpdateService constructor throws, and every later use checks for null
        /// first.
        /// </summary>
        private static UpdateService _UpdateService;
        private static string _BaseDirectory;

        public static Version UpdateTaskVersion { get; set; }

        public static void Launch(string[] args)
        {
            _BaseDirectory = AppDomain.CurrentDomain.BaseDirectory;

            bool createdByCurrentThread;
            // The same name is used for the pipe server below. The out flag is false when another
            // process already created the mutex.
            _Mutex = new Mutex(true, "UpdateTask-B00B46CF-C857-487B-B2C1-FA517FE0E6C2", out createdByCurrentThread);
            if (!createdByCurrentThread)
            {
                // A second instance quits quietly with exit code 0, so only the first launcher
                // keeps running.
                Environment.Exit(0);
                return;
            }
            var switches = new SortedDictionary<string, CommandLineSwitch>
            {
                {LoggedSwitch.Switch.Name, LoggedSwitch.Switch}
            };
            // Only the logged switch is registered, so it is the one switch whose HasValueAdded
            // can become true here.
            CommandLineParser.ParseArgumentsIntoSwitches(args, switches);
            // A log file is named only when logging was asked for on the command line or debug is
            // on in ConfigManager.
            if (LoggedSwitch.Switch.HasValueAdded || ConfigManager.Debug)
            {
                Logger.LoggerFileName = System.IO.Path.Combine(_BaseDirectory, "$UpdateTask.log");
            }
            AppDomain.CurrentDomain.ProcessExit += CurrentDomain_ProcessExit;
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
            // Restart callback: it kills matching import_pyd processes, passes the logged switch
            // on to a new UpdateTask.exe, flushes the log and exits this process.
            _restartTimer = new Timer(state =>
            {
                var exMsg = "";
                // A failed kill is only reported, and the restart still goes ahead.
                if (!KillTaskRelevantProcesses(out exMsg))
                {
                    Report.ReportException("KillTaskRelevantProcesses: " + exMsg);
                }
                var startInfo =
                new ProcessStartInfo
                {
                    Arguments = LoggedSwitch.Switch.HasValueAdded ? "/" + LoggedSwitch.Switch.Name : "",
                    FileName = System.IO.Path.Combine(_BaseDirectory, "UpdateTask.exe"),

                };
                Logger.Log("Start UpdateService. Arguments: " + startInfo.Arguments , true);
                _Mutex.Dispose();
                Process.Start(startInfo);
                Logger.Flush();
                Environment.Exit(0);
            });
            Logger.Log("================================================", true);
            Logger.Log("Start Program.", true);
            Logger.Log("================================================", true);

            var now = DateTime.Now;
            // Gives the time left until ten minutes past the coming midnight. For example, a start
            // at 14:30 gives 9h40m, which is 34,800,000 ms.
            var restartDelay = now.Date.AddDays(1).AddMinutes(10) - now;
            Logger.Log(string.Format("Change Restart timer. offset: {0}", restartDelay), true);
            // Period -1 makes the timer fire once. The cast keeps the whole milliseconds, and a
            // day's worth fits easily in an int.
            _restartTimer.Change((int)restartDelay.TotalMilliseconds, -1);
            UpdateTaskVersion = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
            try
            {
                Logger.Log("new UpdateService", true);
                _UpdateService = new UpdateService();
            }
            catch (Exception ex)
            {
                var exception = "new UpdateService. Exception: " + ex.Message;
                // Construction failure is reported and logged but not rethrown, so the pipe
                // listener still starts with a null service.
                Report.ReportExceptionAsync(exception);
                Logger.Log(exception, true);
            }

            // LongRunning keeps this endless accept loop off the shared thread-pool workers.
            Task.Factory.StartNew(() =>
            {
                while (true)
                {
                    // A new server instance is made for each connection. -1 sets no limit on
                    // server instances, and message mode keeps each client write as one unit.
                    var pipe = new NamedPipeServerStream("UpdateTask-B00B46CF-C857-487B-B2C1-FA517FE0E6C2",
                        PipeDirection.InOut, -1,
                        PipeTransmissionMode.Message,
                        PipeOptions.WriteThrough | PipeOptions.Asynchronous);
                    // Blocks until a client connects. The using block then disposes the pipe after
                    // a single message has been handled.
                    pipe.WaitForConnection();
                    using (pipe)
                    {
                        var bytes = new byte[1000];
                        // Only one Read is done, so a message longer than 1000 bytes is cut off
                        // and will not match either command.
                        var len = pipe.Read(bytes, 0, bytes.Length);
                        var message = Encoding.UTF8.GetString(bytes, 0, len);
                        Logger.Log("pipe connected. message: " + message, true);
                        // The service's TaskUpdateKey goes back as UTF-8 on the same pipe. Write
                        // errors are logged and swallowed so the loop keeps serving.
                        if (message == "QueryTaskUpdateKey")
                        {
                            if (_UpdateService != null)
                            {
                                try
                                {
                                    var taskUpdateKey = _UpdateService.TaskUpdateKey;

                                    Logger.Log("send taskUpdateKey " + taskUpdateKey, true);
                                    var sendMessageBytes = Encoding.UTF8.GetBytes(taskUpdateKey);
                                    pipe.Write(sendMessageBytes, 0, sendMessageBytes.Length);
                                }
                                catch (Exception e)
                                {
                                    Logger.Log("send taskUpdateKey failed.", true);
                                    Logger.LogException(e);
                                }
                            }
                        }
                        else if (message == "Update")
                        {
                            // "Update" sends no reply. Any other text is only logged.
                            if (_UpdateService != null)
                            {
                                Logger.Log("start update", true);
                                _UpdateService.StartUpdate();
                            }
                        }
                    }
                }
            }, TaskCreationOptions.LongRunning);

            _AutoResetEvent = new AutoResetEvent(false);
            if (_UpdateService != null)
            {
                // Start runs after the pipe listener is queued, so clients can already connect
                // while the service starts.
                _UpdateService.Start();
            }
            _AutoResetEvent.WaitOne();
        }






        public static void RegisterAutoStart()
        {
            var launcherFile = System.IO.Path.Combine(_BaseDirectory, "UpdateTask.exe");
            Logger.Log("Begin Util.RegisterAutoStart(true). file: " + launcherFile, true);
            var launcherName = "UpdateTask";
            // Registers UpdateTask.exe under the name "UpdateTask". The result is only logged.
            var result = LauncherUtil.RegisterAutoStart(launcherFile, launcherName, true);
            Logger.Log(string.Format("End Util.RegisterAutoStart(true). result: {0}", result),true);
        }

        public static bool StartUpdate(string updateData,out string msg)
        {

            // Forwards with an empty extra argument.
            return StartUpdate(updateData,"",out msg);
        }

        public static bool StartUpdate(string updateData,   string argument,out string msg)
        {
            msg = "";
            try
            {
                var switches = "";


                // Null or empty update data returns false without starting anything.
                if (string.IsNullOrEmpty(updateData))
                {
                    msg = "updateData 不能为空";
                    return false;
                }
                switches = " /" + UpdateDataSwitch.Switch.Name + ":" + updateData;
                var launcherFile = System.IO.Path.Combine(_BaseDirectory, "UpdateLive.exe");
                var startInfo = 
                new ProcessStartInfo
                {
                    Arguments = argument + (LoggedSwitch.Switch.HasValueAdded ? " /" + LoggedSwitch.Switch.Name : "") + switches,
                    FileName = launcherFile,

                };
                var logString = "StartUpdate. Arguments: " + startInfo.Arguments;
                Report.ReportInfo(logString,2000);
                Logger.Log(logString, true);
                Process.Start(startInfo);
                Logger.Flush();
                // On success the process ends here before it could return, so callers only ever
                // see a false result.
                Environment.Exit(0);
            }
            catch (Exception ex)
            {
                Logger.Log("StartUpdate. Exception: " + ex.Message, true);
                msg = ex.Message;
                return false;
            }
            return true;
        }

        /// <summary>
        ///     发送消息到客户端
        /// </summary>
        /// <param name="message">消息</param>
        /// <param name="waitForResponse">是否等待回应</param>
        /// <returns>回应</returns>
        public static string SendMessageToClient(string message, bool waitForResponse = false)
        {
            // This is a different pipe from the one Launch serves, so here this process acts as
            // the client.
            const string pipeClientName = "LandaNix-883719F0-1560-475C-8093-49FA22FF0096";
            using (
                var pipeUpdateClient = new NamedPipeClientStream(".", pipeClientName,
                    PipeDirection.InOut, PipeOptions.WriteThrough | PipeOptions.Asynchronous))
            {
                try
                {
                    Logger.Log("Start Send Message [" + message + "] to " + pipeClientName + ".", true);
                    // The 100 ms timeout makes a missing or busy server fail fast into the catch.
                    pipeUpdateClient.Connect(100);
                    // Read mode can only be set once the pipe is connected, so it comes after
                    // Connect.
                    pipeUpdateClient.ReadMode = PipeTransmissionMode.Message;
                    var messageBytes = Encoding.UTF8.GetBytes(message);
                    pipeUpdateClient.Write(messageBytes, 0, messageBytes.Length);
                    Logger.Log("Send Message [" + message + "] to " + pipeClientName + " Succeed.", true);
                    if (waitForResponse)
                    {
                        var bytes = new byte[1000];
                        var len = pipeUpdateClient.Read(bytes, 0, bytes.Length);
                        var s = Encoding.UTF8.GetString(bytes, 0, len);
                        Logger.Log("Receive Message: " + s, true);
                        return s;
                    }
                    // Returns an empty string both when no reply is wanted and on failure, so an
                    // empty result cannot tell the two apart.
                    return "";
                }
                catch (Exception ex)
                {
                    Logger.Log(
                        "Send Message [" + message + "] to " + pipeClientName + " Failded. Exception: " +
                        ex.Message, true);
                    return "";
                }
            }
        }

        public static bool KillTaskRelevantProcesses(out string msg)
        {
            msg = "";
            // Only processes that LauncherUtil.CheckModule accepts are killed, and the others are
            // left running.
            var processes = Process.GetProcessesByName("import_pyd");
            foreach (var process in processes)
            {
                if (LauncherUtil.CheckModule(process))
                {
                    try
                    {
                        Logger.Log("Begin Kill import_pyd Process.", true);
                        process.Kill();
                        Logger.Log("End Kill import_pyd Process.", true);
                    }
                    catch (Exception e)
                    {
                        Logger.Log("Kill import_pyd Process Failed. Exception: " + e.Message,
                            true);
                       msg= e.Message;
                        // Stops at the first kill that fails and leaves the rest unattempted,
                        // putting the exception message in msg.
                        return false;
                    }
                }
            }
            return true;
        }


        private static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            try
            {
                using (
                    var sw = new System.IO.StreamWriter(System.IO.Path.Combine(_BaseDirectory, "UpdateTask-B00B46CF-C857-487B-B2C1-FA517FE0E6C2_Exception.log"), true)
                    )
                {
                    // Appends to a file next to the executable rather than the Logger's file, so
                    // crashes are recorded even when logging is off.
                    sw.WriteLine(DateTime.Now.ToString("[yyyy-MM-dd HH:mm:ss.fff] ") + "UnhandledException.");
                    var exception = e.ExceptionObject as Exception;
                    var i = 0;
                    // Walks the InnerException chain, indenting two spaces per level. It writes at
                    // most 11 exceptions, from i = 0 to 10, before ++i reaches 11 and breaks.
                    while (exception != null)
                    {
                        var whitespaces = new string(' ', i * 2);
                        sw.WriteLine(whitespaces + "Message: " + exception.Message);
                        sw.WriteLine(whitespaces + "StackTrace:");
                        sw.WriteLine(exception.StackTrace);
                        sw.WriteLine();
                        sw.Flush();
                        if (++i > 10)
                        {
                            break;
                        }
                        exception = exception.InnerException;
                    }
                }
            }
            catch (Exception)
            {
            }
            Logger.Flush();
            // Exit code -1 marks an unhandled-exception exit, while the single-instance and
            // restart paths exit with 0.
            Environment.Exit(-1);
        }

        private static void CurrentDomain_ProcessExit(object sender, EventArgs e)
        {
            // Runs on every normal exit, including the Environment.Exit calls above, so buffered
            // log lines are written out.
            Logger.Log("ProcessExit.", true);
            Logger.Flush();
        }
    }
}
