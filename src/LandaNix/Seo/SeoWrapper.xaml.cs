/*
 * Builds a panel of five SEO buttons, each of which opens its own content in a dialog through
 * ThirdLevelMenuButtonDialog with manual sizing. A new content instance is created on every click.
 * Three of the contents also get a SaveCompleteCallback that closes their own dialog with the save
 * result.
 */
using System.Windows;
using LandaNix.Seo;

namespace LandaNix.Seo
{
    /// <summary>
    /// SeoWrapper.xaml 的交互逻辑
    /// </summary>
    public partial class SeoWrapper
    {
        public SeoWrapper()
        {
            // This must run first, because GroupContainerWrapper comes from the XAML and is only
            // set once the component is initialized.
            InitializeComponent();
            GroupContainerWrapper.AddButton("百度指数", () => ThirdLevelMenuButtonDialog.ShowDialog("百度指数", new BaiduIndexList(), SizeToContent.Manual));
            GroupContainerWrapper.AddButton("关键词监控", () =>
            {
                var content = new Monitor();
                // The callback captures this content instance, so saving closes only the dialog
                // hosting it and passes the result r on to Close.
                content.SaveCompleteCallback = r => ThirdLevelMenuButtonDialog.Close(content, r);
                ThirdLevelMenuButtonDialog.ShowDialog("关键词监控", content, SizeToContent.Manual);
            });
            GroupContainerWrapper.AddButton("批量监控", () =>
            {
                var content = new MonitorBatch();
                content.SaveCompleteCallback = r => ThirdLevelMenuButtonDialog.Close(content, r);
                ThirdLevelMenuButtonDialog.ShowDialog("批量监控", content, SizeToContent.Manual);
            });
            GroupContainerWrapper.AddButton("百度收录", () =>
            {
                var content = new BaiduRecord();
                content.SaveCompleteCallback = r => ThirdLevelMenuButtonDialog.Close(content, r);
                ThirdLevelMenuButtonDialog.ShowDialog("百度收录", content, SizeToContent.Manual);
            });
            GroupContainerWrapper.AddButton("排名列表", () => ThirdLevelMenuButtonDialog.ShowDialog("排名列表", new RankingList(), SizeToContent.Manual));
        }

        private void BtnKeywordsTemplate_Click(object sender, RoutedEventArgs e)
        {
        }

        private void BtnKeywordsSearch_Click(object sender, RoutedEventArgs e)
        {
        }
    }
}
