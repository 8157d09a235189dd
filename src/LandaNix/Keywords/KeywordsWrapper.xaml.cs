/*
 * Loads the view's markup, then adds two buttons to GroupContainerWrapper, each opening a manually
 * sized dialog titled with its label.
 */
using System.Windows;

namespace LandaNix.Keywords
{
    public partial class KeywordsWrapper
    {
        public KeywordsWrapper()
        {
            InitializeComponent();
            // The lambda builds a new generator on every click, so no generator state carries over
            // between openings of the dialog.
            GroupContainerWrapper.AddButton("关键词组合", () => ThirdLevelMenuButtonDialog.ShowDialog("关键词组合", new KeywordGenerator(), SizeToContent.Manual));
            GroupContainerWrapper.AddButton("标题组合", () => ThirdLevelMenuButtonDialog.ShowDialog("标题组合", new TitleGenerator(), SizeToContent.Manual));
        }

        private void BtnKeywordsTemplate_Click(object sender, RoutedEventArgs e)
        {
        }

        private void BtnKeywordsSearch_Click(object sender, RoutedEventArgs e)
        {
        }
    }
}
