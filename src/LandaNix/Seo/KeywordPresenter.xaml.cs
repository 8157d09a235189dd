/*
 * Shows one keyword as a removable item: the text goes into TxtKeywords, and clicking BtnClose
 * passes the control itself to a callback supplied by the owner, which decides what removal means.
 * Enabling or disabling the control shows or hides the close button and changes the text's right
 * margin to match.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace LandaNix.Seo
{
    /// <summary>
    /// KeywordPresenter.xaml 的交互逻辑
    /// </summary>
    public partial class KeywordPresenter : UserControl
    {
        /// <summary>
        /// Supplied by the constructor; when null, the close click does nothing because of the
        /// null-conditional invoke.
        /// </summary>
        private Action<KeywordPresenter> _closeCallback;
        private string _keyword;

        public string Keyword
        {
            get { return _keyword; }
            set
            {
                // Field and displayed text are updated together, so Keyword always returns what
                // TxtKeywords shows.
                this._keyword = value;
                this.TxtKeywords.Text = _keyword;
            }
        }

        public KeywordPresenter(string keyword,Action<KeywordPresenter> closeCallback)
        {
            InitializeComponent();
            this._keyword = keyword;
            this._closeCallback = closeCallback;
            this.TxtKeywords.Text = keyword;
            this.IsEnabledChanged += KeywordPresenter_IsEnabledChanged;
        }

        private void KeywordPresenter_IsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if(this.IsEnabled)
            {
                // The wider right margin of 20 is used only while the close button is visible; the
                // disabled branch drops it to 5.
                TxtKeywords.Margin = new Thickness(5, 3, 20, 4);
                BtnClose.Visibility = Visibility.Visible;
            }
            else
            {
                TxtKeywords.Margin = new Thickness(5, 3, 5, 4);
                BtnClose.Visibility = Visibility.Hidden;
            }
        }

        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            this._closeCallback?.Invoke(this);
        }
    }
}
