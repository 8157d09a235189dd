/*
 * Code-behind for a WPF Grid whose child elements and button click wiring are declared in its
 * paired XAML markup.
 */
using System.Windows.Controls;

namespace LandaNix.Intro
{
    public partial class IntroWrapper : Grid
    {
        public IntroWrapper()
        {
            // Builds the XAML-declared children and hooks up their events; without this call the
            // grid would show nothing.
            InitializeComponent();
        }

        private void BtnKeywordsTemplate_Click(object sender, System.Windows.RoutedEventArgs e)
        {
        }

        private void BtnKeywordsSearch_Click(object sender, System.Windows.RoutedEventArgs e)
        {
        }
    }
}
