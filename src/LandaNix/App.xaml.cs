using System.Windows;
using LandaNix.CommandLineParser;

namespace LandaNix
{
    /// <summary>
    /// The start: Launcher reads the switches, then the sign-in window checks for updates and signs
    /// in (automatically when the saved settings say so). With the restarted switch it starts in the tray.
    /// </summary>
    public partial class App : Application
    {
        public static new App Current
        {
            get { return (App)Application.Current; }
        }

        /// <summary>
        /// -1 (new version) and 1000 (signed out) are handled by ServiceLogin itself.
        /// </summary>
        public bool ShouldShowErrorMessage(int code)
        {
            return code != -1 && code != 1000;
        }

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            Launcher.Launch(e.Args);
            Login login = new Login();
            Launcher.LoginWindow = login;
            Launcher.CurrentWindow = login;
            if (RestartedSwitch.Switch.HasValueAdded)
            {
                Launcher.Hide(false);
            }
            else
            {
                login.Show();
            }
            login.Initialize();
        }
    }
}
