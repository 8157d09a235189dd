/*
 * Defines two attached properties, Label and AttachControl, with the static Get and Set accessors
 * XAML needs; both default to null.
 */
using System.Windows;

namespace LandaNix.Controls
{
    /// <summary>
    /// 编辑页控件的附加属性：左侧的标签文字与下方附加的控件，由 TextBoxInError 样式显示。
    /// </summary>
    public static class ControlAttachProperty
    {
        /// <summary>
        /// Registered as attached so any DependencyObject can carry it; the null default means no
        /// label.
        /// </summary>
        public static readonly DependencyProperty LabelProperty = DependencyProperty.RegisterAttached(
            "Label", typeof(string), typeof(ControlAttachProperty), new PropertyMetadata(null));

        public static readonly DependencyProperty AttachControlProperty = DependencyProperty.RegisterAttached(
            "AttachControl", typeof(FrameworkElement), typeof(ControlAttachProperty), new PropertyMetadata(null));

        public static string GetLabel(DependencyObject obj)
        {
            return (string)obj.GetValue(LabelProperty);
        }

        public static void SetLabel(DependencyObject obj, string value)
        {
            obj.SetValue(LabelProperty, value);
        }

        /// <summary>
        /// WPF enforces the FrameworkElement property type on SetValue, so the cast holds; an unset
        /// value yields null.
        /// </summary>
        public static FrameworkElement GetAttachControl(DependencyObject obj)
        {
            return (FrameworkElement)obj.GetValue(AttachControlProperty);
        }

        public static void SetAttachControl(DependencyObject obj, FrameworkElement value)
        {
            obj.SetValue(AttachControlProperty, value);
        }
    }
}
