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
            InitializeComponent();
        }

        private void BtnKeywordsTemplate_Click(object sender, RoutedEventArgs e)
        {
        }

        private void BtnKeywordsSearch_Click(object sender, RoutedEventArgs e)
        {
        }
    }
}
