/*
 * One attached bool, IsRequired, with the static Get and Set accessors XAML needs for an attached
 * property.
 */
using System.Windows;

namespace LandaNix.Controls
{
    /// <summary>
    /// 必填的文本框：TextBoxInError 样式在标签前显示 *。
    /// </summary>
    public static class TextBoxRequiredAttachProperty
    {
        /// <summary>
        /// Defaults to false, so only controls that set it are treated as required.
        /// </summary>
        public static readonly DependencyProperty IsRequiredProperty = DependencyProperty.RegisterAttached(
            "IsRequired", typeof(bool), typeof(TextBoxRequiredAttachProperty), new PropertyMetadata(false));

        public static bool GetIsRequired(DependencyObject obj)
        {
            return (bool)obj.GetValue(IsRequiredProperty);
        }

        public static void SetIsRequired(DependencyObject obj, bool value)
        {
            obj.SetValue(IsRequiredProperty, value);
        }
    }
}
