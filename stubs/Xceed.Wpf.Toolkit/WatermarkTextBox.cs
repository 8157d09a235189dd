// Stand-in for Extended.Wpf.Toolkit's WatermarkTextBox: a TextBox that shows its Watermark while empty.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Markup;
using System.Windows.Media;

[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/toolkit", "Xceed.Wpf.Toolkit")]

namespace Xceed.Wpf.Toolkit
{
    public class WatermarkTextBox : TextBox
    {
        public static readonly DependencyProperty WatermarkProperty = DependencyProperty.Register(
            "Watermark", typeof(object), typeof(WatermarkTextBox), new PropertyMetadata(null, (d, e) => ((WatermarkTextBox)d).UpdateWatermark()));

        private WatermarkAdorner _adorner;

        public WatermarkTextBox()
        {
            Loaded += (sender, e) =>
            {
                AdornerLayer layer = AdornerLayer.GetAdornerLayer(this);
                if (layer != null && _adorner == null)
                {
                    _adorner = new WatermarkAdorner(this);
                    layer.Add(_adorner);
                }
            };
        }

        public object Watermark
        {
            get { return GetValue(WatermarkProperty); }
            set { SetValue(WatermarkProperty, value); }
        }

        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            base.OnTextChanged(e);
            UpdateWatermark();
        }

        private void UpdateWatermark()
        {
            _adorner?.InvalidateVisual();
        }

        private sealed class WatermarkAdorner : Adorner
        {
            private readonly WatermarkTextBox _textBox;

            public WatermarkAdorner(WatermarkTextBox textBox) : base(textBox)
            {
                _textBox = textBox;
                IsHitTestVisible = false;
            }

            protected override void OnRender(DrawingContext drawingContext)
            {
                // This stub draws only the Watermark's ToString() as gray text, and keeps showing
                // it while the box has keyboard focus; the toolkit's WatermarkTextBox presents the
                // Watermark as content through WatermarkTemplate and hides it on focus unless
                // KeepWatermarkOnGotFocus is set.
                if (!string.IsNullOrEmpty(_textBox.Text) || _textBox.Watermark == null)
                {
                    return;
                }
                var text = new FormattedText(_textBox.Watermark.ToString(), System.Globalization.CultureInfo.CurrentUICulture, _textBox.FlowDirection,
                    new Typeface(_textBox.FontFamily, _textBox.FontStyle, _textBox.FontWeight, _textBox.FontStretch), _textBox.FontSize, Brushes.Gray,
                    VisualTreeHelper.GetDpi(this).PixelsPerDip);
                var host = (FrameworkElement)_textBox.Template.FindName("PART_ContentHost", _textBox);
                drawingContext.DrawText(text, host.TranslatePoint(new Point(_textBox.Padding.Left + 3, _textBox.Padding.Top + 1), _textBox));
            }
        }
    }
}
