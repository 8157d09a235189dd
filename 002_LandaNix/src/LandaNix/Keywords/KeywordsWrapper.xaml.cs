using System.Windows;

namespace LandaNix.Keywords
{
    public partial class KeywordsWrapper
    {
        public KeywordsWrapper()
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
