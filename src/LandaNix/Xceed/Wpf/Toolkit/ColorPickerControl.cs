using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Xceed.Wpf.Toolkit
{
    /// <summary>
    /// 颜色选择：从一组常用颜色中选一个。
    /// </summary>
    public class ColorPickerControl : ListBox
    {
        private static readonly Color[] _Colors = new Color[]
        {
            Colors.Black, Colors.White, Colors.Gray, Colors.Red, Colors.Orange, Colors.Yellow,
            Colors.Green, Colors.Cyan, Colors.Blue, Colors.Purple, Colors.Brown, Colors.Pink
        };

        public ColorPickerControl()
        {
            this.ItemsPanel = new ItemsPanelTemplate(new FrameworkElementFactory(typeof(WrapPanel)));
            foreach (Color color in _Colors)
            {
                this.Items.Add(new Border { Width = 24, Height = 24, Margin = new Thickness(2), Background = new SolidColorBrush(color), Tag = color });
            }
            this.SelectedIndex = 0;
        }

        public Color SelectedColor
        {
            get
            {
                Border item = this.SelectedItem as Border;
                return item != null ? (Color)item.Tag : Colors.Black;
            }
        }
    }
}
