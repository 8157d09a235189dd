/*
 * Lets the user pick a mark type in a combo box and enter its value, exposing both through the
 * Model property as a MarkModel whose one-based Type follows the combo's zero-based index.
 * Changing the type swaps the text box's watermark prompt and focuses it.
 */
using System.Windows.Controls;

namespace LandaNix.Seo
{
    /// <summary>
    /// KeywordMarkEditor.xaml 的交互逻辑
    /// </summary>
    public partial class KeywordMarkEditor : Grid
    {
        public KeywordMarkEditor()
        {
            InitializeComponent();
        }

        private void ComboBoxType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            string strTip = "";
            switch (ComboBoxType.SelectedIndex)
            {
                case 0: strTip = "请输入域名/网址"; break;
                case 1: strTip = "请输入熊掌号"; break;
                case 2: strTip = "请输入标识码"; break;
            }
            TxtValue.Watermark = strTip;
            TxtValue.Focus();
        }

        public void FocusText()
        {
            TxtValue.Focus();
        }

        private void Grid_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            // Defaults to the first type, since an unselected index of -1 would make the Model
            // getter report Type 0.
            if (ComboBoxType.SelectedIndex == -1) ComboBoxType.SelectedIndex = 0;
        }

        public Model.MarkModel Model
        {
            get
            {
                // Builds a fresh model on each read; for example, index 2 gives Type 3, and null
                // text gives an empty Value.
                return new Model.MarkModel()
                {
                    Type = ComboBoxType.SelectedIndex + 1,
                    Value = TxtValue.Text?.Trim() ?? ""
                };
            }
            set
            {
                if (value == null)
                {
                    ComboBoxType.SelectedIndex = 0;
                    TxtValue.Text = "";
                    return;
                }
                int index = value.Type - 1;
                // Clamps a Type of 0 or below to the first entry.
                if (index < 0) index = 0;
                ComboBoxType.SelectedIndex = index;
                TxtValue.Text = value.Value;
            }
        }
    }
}
