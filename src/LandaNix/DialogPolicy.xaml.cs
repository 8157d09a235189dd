using System.Windows;

namespace LandaNix
{
    /// <summary>
    /// The platform agreement; accepting closes it with true.
    /// </summary>
    public partial class DialogPolicy : Window
    {
        public DialogPolicy()
        {
            InitializeComponent();
        }

        private void BtnAgree_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
