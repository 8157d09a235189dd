using System;
using System.Windows;
using System.Windows.Controls;

namespace Xceed.Wpf.Toolkit
{
    /// <summary>
    /// 分页：上一页、下一页和“当前页 / 总页数”。PageIndex 改变后引发 PageChanged。
    /// </summary>
    public class DataPager : StackPanel
    {
        public static readonly DependencyProperty PageIndexProperty = DependencyProperty.Register(
            "PageIndex", typeof(int), typeof(DataPager),
            new FrameworkPropertyMetadata(1, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnPageIndexChanged));

        public static readonly DependencyProperty PageSizeProperty = DependencyProperty.Register(
            "PageSize", typeof(int), typeof(DataPager), new PropertyMetadata(10, OnCountChanged));

        public static readonly DependencyProperty TotalCountProperty = DependencyProperty.Register(
            "TotalCount", typeof(int), typeof(DataPager), new PropertyMetadata(0, OnCountChanged));

        private readonly Button _previousButton = new Button { Content = "上一页", Padding = new Thickness(10, 2, 10, 2) };
        private readonly Button _nextButton = new Button { Content = "下一页", Padding = new Thickness(10, 2, 10, 2) };
        private readonly TextBlock _pageText = new TextBlock { VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(10, 0, 10, 0) };

        public DataPager()
        {
            this.Orientation = Orientation.Horizontal;
            this.HorizontalAlignment = HorizontalAlignment.Center;
            _previousButton.Click += (sender, e) => this.PageIndex--;
            _nextButton.Click += (sender, e) => this.PageIndex++;
            this.Children.Add(_previousButton);
            this.Children.Add(_pageText);
            this.Children.Add(_nextButton);
            UpdatePages();
        }

        public event EventHandler<PageChangedEventArgs> PageChanged;

        public int PageIndex
        {
            get { return (int)GetValue(PageIndexProperty); }
            set { SetValue(PageIndexProperty, value); }
        }

        public int PageSize
        {
            get { return (int)GetValue(PageSizeProperty); }
            set { SetValue(PageSizeProperty, value); }
        }

        public int TotalCount
        {
            get { return (int)GetValue(TotalCountProperty); }
            set { SetValue(TotalCountProperty, value); }
        }

        private static void OnPageIndexChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            DataPager pager = (DataPager)d;
            pager.UpdatePages();
            // 绑定在属性改变回调之后才把新页码写回数据源，所以事件稍后引发。
            pager.Dispatcher.BeginInvoke(new Action(() => pager.PageChanged?.Invoke(pager, new PageChangedEventArgs())));
        }

        private static void OnCountChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((DataPager)d).UpdatePages();
        }

        private void UpdatePages()
        {
            int pageCount = Math.Max(1, (this.TotalCount + this.PageSize - 1) / Math.Max(1, this.PageSize));
            _pageText.Text = this.PageIndex + " / " + pageCount;
            _previousButton.IsEnabled = this.PageIndex > 1;
            _nextButton.IsEnabled = this.PageIndex < pageCount;
        }
    }
}
