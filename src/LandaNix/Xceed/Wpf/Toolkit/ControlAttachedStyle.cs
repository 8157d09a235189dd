/*
 * Declares a CornerRadius attached property that any DependencyObject can carry, with the static
 * Get and Set pairs that XAML needs to read and write it; the value only sits in the property
 * system for templates or code to read.
 */
using System.Windows;

namespace Xceed.Wpf.Toolkit
{
    public class ControlAttachedStyle
    {
        private static void OnCornerRadiusChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            d.SetCurrentValue(ControlAttachedStyle.CornerRadiusProperty, (CornerRadius)e.NewValue);
        }
        public static void SetCornerRadius(DependencyObject dependencyObject, CornerRadius value)
        {
            dependencyObject.SetValue(ControlAttachedStyle.CornerRadiusProperty, value);
        }
        public static CornerRadius GetCornerRadius(DependencyObject dependencyObject)
        {
            return (CornerRadius)dependencyObject.GetValue(ControlAttachedStyle.CornerRadiusProperty);
        }
        /// <summary>
        /// With no value set, every corner is 0 (default CornerRadius); on a change, the callback
        /// writes the new value back as the current value, which keeps its style or trigger source.
        /// </summary>
        public static readonly DependencyProperty CornerRadiusProperty = DependencyProperty.RegisterAttached("CornerRadius", typeof(CornerRadius), typeof(ControlAttachedStyle), new PropertyMetadata(default(CornerRadius), OnCornerRadiusChanged));
    }
}
