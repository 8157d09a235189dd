/*
 * Overlays a gray TextBlock on a PasswordBox in one Grid cell and shows it only while the password
 * is empty; the inner box's PasswordChanged is raised again with this control as sender.
 */
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace LandaNix.Controls
{
    /// <summary>
    /// A password box with a watermark. PasswordBox is sealed, so this wraps one.
    /// </summary>
    public class WatermarkPasswordBox : Grid
    {
        /// <summary>
        /// Looked up once by reflection; if PasswordBox has no such non-public method, the field is
        /// null and SetSelection does nothing.
        /// </summary>
        private static readonly MethodInfo _SelectMethod = typeof(PasswordBox).GetMethod("Select", BindingFlags.Instance | BindingFlags.NonPublic, null, new[] { typeof(int), typeof(int) }, null);
        private readonly PasswordBox _passwordBox = new PasswordBox { VerticalContentAlignment = VerticalAlignment.Center };
        /// <summary>
        /// IsHitTestVisible false lets clicks on the watermark reach the password box beneath it.
        /// </summary>
        private readonly TextBlock _watermark = new TextBlock { Foreground = Brushes.Gray, Margin = new Thickness(5, 0, 0, 0), VerticalAlignment = VerticalAlignment.Center, IsHitTestVisible = false };

        public WatermarkPasswordBox()
        {
            Watermark = "请输入密码";
            Children.Add(_passwordBox);
            Children.Add(_watermark);
            _passwordBox.PasswordChanged += (sender, e) =>
            {
                // Visibility follows only PasswordChanged; the watermark starts visible since the
                // box starts empty.
                _watermark.Visibility = _passwordBox.Password.Length == 0 ? Visibility.Visible : Visibility.Collapsed;
                PasswordChanged?.Invoke(this, e);
            };
        }

        public event RoutedEventHandler PasswordChanged;

        public string Password
        {
            get { return _passwordBox.Password; }
            set { _passwordBox.Password = value; }
        }

        public string Watermark
        {
            get { return _watermark.Text; }
            set { _watermark.Text = value; }
        }

        public void SetSelection(int start, int length)
        {
            _SelectMethod?.Invoke(_passwordBox, new object[] { start, length });
        }
    }
}
