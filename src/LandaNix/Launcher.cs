/*
 * The client's start and the state its windows share: it parses the switches, sets the headers
 * HttpClientHelper sends, keeps the sign-in and main windows, hides the app to the tray, restarts
 * or shuts it down, and looks after UpdateTask.exe (start, pipe messages, kill).
 */
namespace LandaNix
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.IO.Pipes;
    using System.Linq;
    using System.Reflection;
    using System.Text;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Media;
    using System.Windows.Threading;
    using LandaNix.CommandLineParser;
    using LandaNix.Model;

    public static class Launcher
    {
        /// <summary>
        /// Pipe name shared with UpdateTask; SendMessageToUpdateServiceAsync connects to it on the
        /// local machine.
        /// </summary>
        private const string UpdateServicePipeName = "UpdateTask-B00B46CF-C857-487B-B2C1-FA517FE0E6C2";
        private static System.Windows.Forms.NotifyIcon _NotifyIcon;
        /// <summary>
        /// Kept in a static field so the System.Threading.Timer stays referenced and keeps firing.
        /// </summary>
        private static Timer _ReportTimer;
        private static ImageSource _IconImageSource;
        /// <summary>
        /// Set once by Shutdown and never cleared; from then on Hide, Restart and the tray logout
        /// do nothing.
        /// </summary>
        private static bool _IsShuttingDown;

        /// <summary>
        /// Recorded in Launch; RunOnMainThread compares against it, so Launch must run on the UI
        /// thread before any call that marshals there.
        /// </summary>
        public static int MainThreadId;

        /// <summary>
        /// 0 while signed in; ServiceLogin sets it to 1 on the first forced sign-out.
        /// </summary>
        public static int HasLogout;

        public static Dispatcher Dispatcher { get; private set; }

        /// <summary>
        /// The sign-in window in use; Logout replaces it with a new one.
        /// </summary>
        public static Login LoginWindow { get; set; }

        /// <summary>
        /// The window that Hide hides and the tray double click brings back: the sign-in window, or
        /// the main window once it has been shown.
        /// </summary>
        public static Window CurrentWindow { get; set; }

        /// <summary>
        /// Created once by ShowMainWindowAndRunApp and reused; Logout only hides it.
        /// </summary>
        public static MainWindow MainWindow { get; private set; }

        public static Version ClientVersion { get; set; }

        public static Version ClientVersionFromServer { get; set; }

        public static List<AssemblyInfo> UpdateAssemblyList { get; set; }

        public static bool ShouldStartUpdateService { get; set; }

        /// <summary>
        /// Set in Launch to Logout and ShowMainWindow; the tray's logout item calls LogoutCallback.
        /// </summary>
        public static Action LogoutCallback { get; set; }

        public static Action ShowMainWindowCallback { get; set; }

        public static ImageSource IconImageSource
        {
            // Built on first use and cached.
            get { return _IconImageSource ?? (_IconImageSource = IconUtil.GetIconImageSource()); }
        }

        /// <summary>
        /// Must be the first call: it captures the UI thread and dispatcher, fills the switches,
        /// turns on logging for /l or a debug config, and sets the identity that HttpClientHelper
        /// sends.
        /// </summary>
        public static void Launch(string[] args)
        {
            MainThreadId = Thread.CurrentThread.ManagedThreadId;
            Dispatcher = Dispatcher.CurrentDispatcher;
            // Keyed by each switch's lowercase Name, "l" and "r".
            var switches = new SortedDictionary<string, CommandLineSwitch>
            {
                { LoggedSwitch.Switch.Name, LoggedSwitch.Switch },
                { RestartedSwitch.Switch.Name, RestartedSwitch.Switch }
            };
            CommandLineParser.CommandLineParser.ParseArgumentsIntoSwitches(args, switches);
            if (LoggedSwitch.Switch.HasValueAdded || ConfigManager.Debug)
            {
                // Set before the first Log call so the start line below is written; the file sits
                // next to the executable.
                Logger.LoggerFileName = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "$LandaNix.log");
            }
            Logger.Log("Start LandaNix. Arguments: " + string.Join(" ", args), true);

            ClientVersion = Assembly.GetExecutingAssembly().GetName().Version;
            HttpClientHelper.DeviceId = LauncherUtil.GetDeviceId();
            // The OS version string, e.g. "Microsoft Windows NT 6.1.7601 Service Pack 1", sent as
            // Base64 of its UTF-8 bytes.
            HttpClientHelper.DeviceType = Convert.ToBase64String(Encoding.UTF8.GetBytes(Environment.OSVersion.ToString()));
            HttpClientHelper.ClientVersion = ClientVersion.ToString();

            LogoutCallback = Logout;
            ShowMainWindowCallback = ShowMainWindow;
        }

        public static void ShowMainWindowAndRunApp()
        {
            if (MainWindow == null)
            {
                MainWindow = new MainWindow();
            }
            ShowMainWindow();
        }

        /// <summary>
        /// While the sign-in window is in the tray, the main window becomes the current window
        /// hidden, and the tray's double click opens it.
        /// </summary>
        private static void ShowMainWindow()
        {
            // Captured before the next line hides the sign-in window, which would otherwise always
            // make inTray true.
            bool inTray = LoginWindow.Visibility == Visibility.Hidden;
            LoginWindow.Visibility = Visibility.Hidden;
            Application.Current.MainWindow = MainWindow;
            CurrentWindow = MainWindow;
            if (inTray)
            {
                MainWindow.Visibility = Visibility.Hidden;
                return;
            }
            MainWindow.Show();
            MainWindow.Activate();
        }

        /// <summary>
        /// Forced sign-out: the main window goes away and a new sign-in window signs in again with
        /// the credentials of the last one.
        /// </summary>
        private static void Logout()
        {
            // The main window is hidden, not closed, so ShowMainWindowAndRunApp reuses it after
            // the next sign-in.
            MainWindow.Hide();
            Login login = new Login();
            CurrentWindow = login;
            login.Show();
            login.Relogin();
            LoginWindow = login;
        }

        public static void ShowMessage(string message, string message2)
        {
            // A visible main window shows the message; otherwise the current window does if it is
            // a sign-in window, else LoginWindow.
            if (MainWindow != null && MainWindow.Visibility == Visibility.Visible)
            {
                MainWindow.ShowMessage(message, message2, false);
            }
            else
            {
                (CurrentWindow as Login ?? LoginWindow).ShowMessage(message, message2, false);
            }
        }

        public static void ShowErrorMessage(int code, string message, string message2)
        {
            // Codes -1 and 1000 are dropped here.
            if (App.Current.ShouldShowErrorMessage(code))
            {
                ShowMessage(message, message2);
            }
        }

        /// <summary>
        /// Hides the current window and keeps the app in the tray; a double click brings it back.
        /// </summary>
        public static void Hide(bool showTip)
        {
            if (_IsShuttingDown)
            {
                return;
            }
            if (CurrentWindow != null)
            {
                CurrentWindow.Visibility = Visibility.Hidden;
            }
            // The tray icon and its menu are built on the first Hide and reused; the menu has a
            // logout item and an exit item.
            if (_NotifyIcon == null)
            {
                var logoutItem = new System.Windows.Forms.MenuItem("注销", (s, e) =>
                {
                    ServiceLogin.Logout();
                    // ServiceLogin.Logout always runs; a new sign-in window follows only if the
                    // main window was current and no shutdown began meanwhile.
                    if (!_IsShuttingDown && CurrentWindow == MainWindow)
                    {
                        LogoutCallback();
                    }
                });
                _NotifyIcon = new System.Windows.Forms.NotifyIcon
                {
                    Icon = IconUtil.GetIcon(),
                    Text = SysParam.ProductName,
                    ContextMenu = new System.Windows.Forms.ContextMenu(new[] { logoutItem, new System.Windows.Forms.MenuItem("退出", (s, e) => Shutdown()) })
                };
                // Logout is enabled only while the main window is the current window.
                _NotifyIcon.ContextMenu.Popup += (s, e) => logoutItem.Enabled = CurrentWindow == MainWindow;
                _NotifyIcon.DoubleClick += (s, e) =>
                {
                    if (CurrentWindow != null)
                    {
                        CurrentWindow.Visibility = Visibility.Visible;
                        CurrentWindow.Activate();
                    }
                };
            }
            _NotifyIcon.Visible = true;
            if (showTip)
            {
                // 3000 ms is the balloon's requested display time.
                _NotifyIcon.ShowBalloonTip(3000, SysParam.ProductName, "程序已最小化到托盘，双击图标打开。", System.Windows.Forms.ToolTipIcon.Info);
            }
        }

        /// <summary>
        /// Starts a new client (as administrator when asked) and shuts this one down.
        /// </summary>
        public static void Restart(bool runAsAdministrator = false)
        {
            if (_IsShuttingDown)
            {
                return;
            }
            RunOnMainThread(() =>
            {
                var arguments = new List<string>();
                // A window hidden to the tray passes /r so the new instance starts in the tray,
                // and /l carries logging over; e.g. with both the arguments are "/r /l".
                if (CurrentWindow != null && CurrentWindow.Visibility == Visibility.Hidden)
                {
                    arguments.Add("/" + RestartedSwitch.Switch.Name);
                }
                if (LoggedSwitch.Switch.HasValueAdded)
                {
                    arguments.Add("/" + LoggedSwitch.Switch.Name);
                }
                // runas needs UseShellExecute; if elevation is refused or the start fails, the
                // error is logged and this instance still shuts down.
                var startInfo = new ProcessStartInfo
                {
                    FileName = Assembly.GetExecutingAssembly().Location,
                    Arguments = string.Join(" ", arguments),
                    UseShellExecute = true,
                    Verb = runAsAdministrator ? "runas" : ""
                };
                Logger.Log("Restart. Arguments: " + startInfo.Arguments, true);
                try
                {
                    Process.Start(startInfo);
                }
                catch (Exception e)
                {
                    Logger.LogException(e);
                }
                Shutdown();
            });
        }

        public static void Shutdown()
        {
            // The flag is set on the calling thread before marshaling, so Hide and Restart return
            // early even while the shutdown is still queued.
            _IsShuttingDown = true;
            RunOnMainThread(() =>
            {
                Logger.Log("Shutdown.", true);
                if (_NotifyIcon != null)
                {
                    _NotifyIcon.Visible = false;
                    // The tray icon is hidden and disposed before the app exits so it does not
                    // stay in the notification area.
                    _NotifyIcon.Dispose();
                }
                Logger.Flush();
                Application.Current.Shutdown();
            });
        }

        public static void KillUpdate()
        {
            UpdateTask.UpdateService.KillUpdateProcess();
        }

        /// <summary>
        /// Starts UpdateTask.exe from the client's folder when the server allows it and it isn't running.
        /// </summary>
        public static void CheckUpdateServiceStarted()
        {
            if (!ShouldStartUpdateService)
            {
                return;
            }
            // A running UpdateTask counts only if it was started from this client's folder; one
            // started elsewhere does not prevent a new start.
            if (Process.GetProcessesByName("UpdateTask").Any(LauncherUtil.CheckModule))
            {
                return;
            }
            try
            {
                var startInfo = new ProcessStartInfo
                {
                    FileName = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "UpdateTask.exe"),
                    Arguments = LoggedSwitch.Switch.HasValueAdded || ConfigManager.Debug ? "/" + LoggedSwitch.Switch.Name : ""
                };
                Logger.Log("Start UpdateService. Arguments: " + startInfo.Arguments, true);
                Process.Start(startInfo);
            }
            catch (Exception e)
            {
                Logger.LogException(e);
                // Reported without waiting for the result.
                Report.ReportExceptionAsync("Start UpdateService failed. " + e.Message);
            }
        }

        public static Task SendMessageToUpdateServiceAsync(string message)
        {
            return Task.Factory.StartNew(() =>
            {
                try
                {
                    // Runs on CustomTaskScheduler. It waits up to one second to connect, writes
                    // the UTF-8 bytes as one message and reads no reply. Any failure, such as a
                    // connect timeout when UpdateTask is not listening, is logged rather than
                    // thrown.
                    using (var pipe = new NamedPipeClientStream(".", UpdateServicePipeName, PipeDirection.InOut, PipeOptions.WriteThrough | PipeOptions.Asynchronous))
                    {
                        pipe.Connect(1000);
                        pipe.ReadMode = PipeTransmissionMode.Message;
                        var messageBytes = Encoding.UTF8.GetBytes(message);
                        pipe.Write(messageBytes, 0, messageBytes.Length);
                        Logger.Log("Send Message [" + message + "] to " + UpdateServicePipeName + " Succeed.", true);
                    }
                }
                catch (Exception e)
                {
                    Logger.Log("Send Message [" + message + "] to " + UpdateServicePipeName + " Failed. Exception: " + e.Message, true);
                }
            }, CancellationToken.None, TaskCreationOptions.None, CustomTaskScheduler.Current);
        }

        /// <summary>
        /// Reports to the server every ten minutes, the first time after dueTime milliseconds.
        /// </summary>
        public static void SetReportTimer(int dueTime)
        {
            // The first call creates the timer; later calls move the first report to dueTime from
            // now and keep the ten-minute period, e.g. 5000 reports after 5 s, then every 10 min.
            TimeSpan period = TimeSpan.FromMinutes(10);
            if (_ReportTimer == null)
            {
                // Callbacks run on thread-pool threads and send an empty info report.
                _ReportTimer = new Timer(s => Report.ReportInfo(""), null, TimeSpan.FromMilliseconds(dueTime), period);
            }
            else
            {
                _ReportTimer.Change(TimeSpan.FromMilliseconds(dueTime), period);
            }
        }

        private static void RunOnMainThread(Action action)
        {
            if (Thread.CurrentThread.ManagedThreadId == MainThreadId)
            {
                action();
            }
            else
            {
                // Invoke blocks the caller until the action has run on the UI thread.
                Dispatcher.Invoke(action);
            }
        }
    }
}
