using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Documents;

namespace LandaNix
{
    /// <summary>
    /// The main window: the Intro, Keywords and Seo menus, and the masks and messages the tools use
    /// when they are not inside a ThirdLevelMenuButtonDialog.
    /// </summary>
    public partial class MainWindow : Window
    {
        private int _loadingCount;

        public MainWindow()
        {
            InitializeComponent();
            Current = this;
            Icon = Launcher.IconImageSource;
            Title = SysParam.ProductName;
        }

        public static MainWindow Current { get; private set; }

        public void SetLoadingMaskVisible(bool visible)
        {
            _loadingCount = visible ? _loadingCount + 1 : System.Math.Max(0, _loadingCount - 1);
            LoadingMask.Visibility = _loadingCount > 0 ? Visibility.Visible : Visibility.Collapsed;
        }

        public void SetDialogMaskVisible(bool visible)
        {
            MessageMask.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
        }

        public bool? ShowDialog(string message, string message2, string cancel, string ok)
        {
            var dialog = CreateDialog(MessageBoxButton.OKCancel, message, message2, false);
            if (!string.IsNullOrEmpty(cancel))
            {
                dialog.BtnCancel.Content = cancel;
            }
            if (!string.IsNullOrEmpty(ok))
            {
                dialog.BtnOK.Content = ok;
            }
            return dialog.ShowDialog();
        }

        public void ShowMessage(string message, string message2, bool autoClose)
        {
            ShowMessage(CreateDialog(MessageBoxButton.OK, message, message2, autoClose));
        }

        public void ShowMessage(List<Run> message, List<Run> message2, bool autoClose)
        {
            var dialog = CreateDialog(MessageBoxButton.OK, "", "", autoClose);
            dialog.TxtLine1.Inlines.Clear();
            dialog.TxtLine2.Inlines.Clear();
            if (message != null)
            {
                dialog.TxtLine1.Inlines.AddRange(message);
            }
            if (message2 != null)
            {
                dialog.TxtLine2.Inlines.AddRange(message2);
            }
            ShowMessage(dialog);
        }

        private DialogMessage CreateDialog(MessageBoxButton button, string message, string message2, bool autoClose)
        {
            var dialog = new DialogMessage(button, MessageBoxImage.Asterisk, message, message2, autoClose);
            if (IsVisible)
            {
                dialog.Owner = this;
            }
            return dialog;
        }

        private void ShowMessage(DialogMessage dialog)
        {
            SetDialogMaskVisible(true);
            dialog.ShowDialog();
            SetDialogMaskVisible(false);
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            Launcher.Hide(true);
            e.Cancel = true;
        }
    }
}
