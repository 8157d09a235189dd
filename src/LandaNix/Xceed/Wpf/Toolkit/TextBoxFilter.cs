/*
 * Declares a Filter attached property for text boxes: when its value changes on a TextBox, the
 * change callback builds a TextBoxFilterHandler that filters that box's typing in the chosen mode;
 * other element types ignore it.
 */
using System.Windows;
using System.Windows.Controls;

namespace Xceed.Wpf.Toolkit
{
    public class TextBoxFilter
    {
        private static void OnFilterPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            TextBox txtBox = d as TextBox;
            if (txtBox != null)
            {
                // The box's earlier handler stops filtering, and the new one is kept on the box so
                // that the next change can stop it in turn.
                TextBoxFilterHandler oldHandler = txtBox.GetValue(TextBoxFilter.HandlerProperty) as TextBoxFilterHandler;
                if (oldHandler != null)
                {
                    oldHandler.Detach();
                }
                TextBoxFilterHandler handler = new TextBoxFilterHandler(txtBox, (FilterMode)e.NewValue);
                txtBox.SetValue(TextBoxFilter.HandlerProperty, handler);
            }
        }
        public static void SetFilter(DependencyObject dependencyObject, FilterMode mode)
        {
            dependencyObject.SetValue(TextBoxFilter.FilterProperty, mode);
        }
        public static FilterMode GetFilter(DependencyObject dependencyObject)
        {
            return (FilterMode)dependencyObject.GetValue(TextBoxFilter.FilterProperty);
        }
        /// <summary>
        /// No default value is given, so the default is the enum's zero value; the callback runs
        /// only on a change, so a box left at that default gets no handler.
        /// </summary>
        public static readonly DependencyProperty FilterProperty = DependencyProperty.RegisterAttached("Filter", typeof(FilterMode), typeof(TextBoxFilter), new PropertyMetadata(new PropertyChangedCallback(OnFilterPropertyChanged)));
        private static readonly DependencyProperty HandlerProperty = DependencyProperty.RegisterAttached("Handler", typeof(TextBoxFilterHandler), typeof(TextBoxFilter));
    }
}
