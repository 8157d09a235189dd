/*
 * Code-behind for a modal colour dialog: the caller shows it, checks the result, then reads
 * SelectedColor from the embedded picker.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Xceed.Wpf.Toolkit
{
    public partial class ColorDialog : Window
    {
        public ColorDialog()
        {
            InitializeComponent();
        }
        public Color SelectedColor
        {
            get { return colorPicker.SelectedColor; }
        }
        /// <summary>
        /// Enter accepts the chosen colour as the OK button does.
        /// </summary>
        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
                this.DialogResult = true;
        }
        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult on a dialog shown with ShowDialog closes it, and ShowDialog
            // returns this value.
            this.DialogResult = true;
        }
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }
    }
}
