/*
 * Both buttons and the optional timer end the dialog by setting DialogResult: true for OK and the
 * timer, false for Cancel.
 */
using System;
using System.Windows;
using System.Windows.Threading;

namespace LandaNix
{
    /// <summary>
    /// A message with OK, or OK and Cancel; with autoClose it closes itself after two seconds.
    /// </summary>
    public partial class DialogMessage : Window
    {
        public DialogMessage(MessageBoxButton button, MessageBoxImage image, string message1, string message2, bool autoClose = false)
        {
            InitializeComponent();
            TxtLine1.Text = message1;
            TxtLine2.Text = message2;
            // Cancel shows only for OKCancel and YesNoCancel; any other button value leaves just
            // OK.
            BtnCancel.Visibility = button == MessageBoxButton.OKCancel || button == MessageBoxButton.YesNoCancel ? Visibility.Visible : Visibility.Collapsed;
            if (autoClose)
            {
                var timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(2) };
                timer.Tick += (s, e) =>
                {
                    timer.Stop();
                    // If the user has already closed the window, DialogResult is left alone, since
                    // setting it on a closed window throws.
                    if (IsVisible)
                    {
                        DialogResult = true;
                    }
                };
                // The timer starts on Loaded, so the two seconds count from when the window
                // appears.
                Loaded += (s, e) => timer.Start();
            }
        }

        private void BtnOK_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}
