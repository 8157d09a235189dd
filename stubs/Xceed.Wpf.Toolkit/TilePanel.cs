// Stand-in for Extended.Wpf.Toolkit's TilePanel: a wrap panel whose tiles are TileWidth by TileHeight.
using System.Windows;
using System.Windows.Controls;

namespace Xceed.Wpf.Toolkit
{
    public class TilePanel : WrapPanel
    {
        public static readonly DependencyProperty TileWidthProperty = DependencyProperty.Register(
            "TileWidth", typeof(double), typeof(TilePanel), new PropertyMetadata(double.NaN, (d, e) => ((TilePanel)d).ItemWidth = (double)e.NewValue));

        public static readonly DependencyProperty TileHeightProperty = DependencyProperty.Register(
            "TileHeight", typeof(double), typeof(TilePanel), new PropertyMetadata(double.NaN, (d, e) => ((TilePanel)d).ItemHeight = (double)e.NewValue));

        public static readonly DependencyProperty HorizontalContentAlignmentProperty =
            Control.HorizontalContentAlignmentProperty.AddOwner(typeof(TilePanel));

        public static readonly DependencyProperty VerticalContentAlignmentProperty =
            Control.VerticalContentAlignmentProperty.AddOwner(typeof(TilePanel));

        public double TileWidth
        {
            get { return (double)GetValue(TileWidthProperty); }
            set { SetValue(TileWidthProperty, value); }
        }

        public double TileHeight
        {
            get { return (double)GetValue(TileHeightProperty); }
            set { SetValue(TileHeightProperty, value); }
        }

        public HorizontalAlignment HorizontalContentAlignment
        {
            get { return (HorizontalAlignment)GetValue(HorizontalContentAlignmentProperty); }
            set { SetValue(HorizontalContentAlignmentProperty, value); }
        }

        public VerticalAlignment VerticalContentAlignment
        {
            get { return (VerticalAlignment)GetValue(VerticalContentAlignmentProperty); }
            set { SetValue(VerticalContentAlignmentProperty, value); }
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            foreach (UIElement child in InternalChildren)
            {
                var element = child as FrameworkElement;
                if (element != null)
                {
                    element.HorizontalAlignment = HorizontalContentAlignment;
                    element.VerticalAlignment = VerticalContentAlignment;
                }
            }
            return base.ArrangeOverride(finalSize);
        }
    }
}
