/*
 * Adds an IsEscCloseEnabled attached property for windows: while it is true on a Window, a shared
 * static PreviewKeyDown handler is attached that closes that window on Escape.
 */
using System.Windows;
using System.Windows.Input;

namespace Xceed.Wpf.Toolkit
{
    internal class WindowCustomStyle
    {
        private static void OnIsEscCloseEnabledChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // A change to true subscribes and a change to false unsubscribes; the handler is
            // static, so one method serves every window and finds its window through sender.
            if ((bool)e.NewValue)
            {
                Window win = d as Window;
                if (win != null)
                {
                    win.PreviewKeyDown += Window_PreviewKeyDown;
                }
            }
            else
            {
                Window win = d as Window;
                if (win != null)
                {
                    win.PreviewKeyDown -= Window_PreviewKeyDown;
                }
            }
        }
        private static void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // PreviewKeyDown tunnels from the window down to the focused control, so this runs
            // before child controls see the Escape key.
            if (e.Key == Key.Escape)
            {
                Window win = sender as Window;
                if (win != null)
                {
                    win.Close();
                }
            }
        }
        public static void SetIsEscCloseEnabled(DependencyObject dependencyObject, bool value)
        {
            dependencyObject.SetValue(WindowCustomStyle.IsEscCloseEnabledProperty, value);
        }
        public static bool GetIsEscCloseEnabled(DependencyObject dependencyObject)
        {
            return (bool)dependencyObject.GetValue(WindowCustomStyle.IsEscCloseEnabledProperty);
        }
        /// <summary>
        /// Defaults to false, so a window closes on Escape only once the property is set to true.
        /// </summary>
        public static readonly DependencyProperty IsEscCloseEnabledProperty = DependencyProperty.RegisterAttached("IsEscCloseEnabled", typeof(bool), typeof(WindowCustomStyle), new PropertyMetadata(false, OnIsEscCloseEnabledChanged));
    }
}
