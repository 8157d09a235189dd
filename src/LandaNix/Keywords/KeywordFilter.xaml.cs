/*
 * A WPF panel that collects keywords from a text box and reports a save or a draft through
 * SaveCompleteCallback. Keywords are parsed by BusinessHelper.GetKeywordList, both for the live
 * count and for the query model. Each text change restarts a one-shot timer, so the count label
 * refreshes half a second after typing stops. Save validates through GetModel before invoking the
 * callback, while draft invokes it without checking.
 */
using LandaNix.Model;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Threading;

namespace LandaNix.Keywords
{
    /// <summary>
    /// KeywordFilter.xaml 的交互逻辑
    /// </summary>
    public partial class KeywordFilter : ScrollViewer
    {
        /// <summary>
        /// Created with the callback-only constructor, so it has an infinite due time and fires
        /// only after SyncKeywordCount calls Change.
        /// </summary>
        private Timer _updateKeywordCountTimer;

        public Action<bool> SaveCompleteCallback { get; internal set; }

        public KeywordFilter()
        {
            this.InitializeComponent();

            this.Loaded += (s, e) => {
                this.TxtKeyword.Focus();
            };

            // The timer callback runs on a thread-pool thread, so reading TxtKeyword and writing
            // TxtKeywordCount are queued onto the UI thread through the dispatcher.
            _updateKeywordCountTimer = new Timer((s) => this.Dispatcher.BeginInvoke((Action)(() => {
                int keywordCount = this.GetKeywordList().Count;
                this.TxtKeywordCount.Text = keywordCount.ToString();
            })));
        }

        public void Closing(CancelEventArgs e)
        {
            
        }

        private void BtnSave_Click(object sender, RoutedEventArgs e)
        {
            // GetModel serves here only as a validation check; on blank input it has already shown
            // the message, so the callback is skipped.
            if (this.GetModel() == null) return;
            this.SaveCompleteCallback?.Invoke(true);
        }

        private void BtnSaveDraft_Click(object sender, RoutedEventArgs e)
        {
            // Draft passes false and skips the non-empty check that Save applies.
            this.SaveCompleteCallback?.Invoke(false);
        }

        internal BaiduIndexQueryModel GetModel()
        {
            // Whitespace-only text counts as empty, so callers must handle a null return.
            if (string.IsNullOrEmpty(this.TxtKeyword.Text?.Trim()))
            {
                ThirdLevelMenuButtonDialog.ShowMessage(this, "请输入关键词！", false);
                return null;
            }

            BaiduIndexQueryModel model = new BaiduIndexQueryModel()
            {
                KeywordList = this.GetKeywordList()
            };
            return model;
        }

        private List<string> GetKeywordList()
        {
            return BusinessHelper.GetKeywordList(this.TxtKeyword.Text);
        }

        private void TxtKeyword_TextChanged(object sender, TextChangedEventArgs e)
        {
            this.SyncKeywordCount();
        }

        private void SyncKeywordCount()
        {
            // A due time of 0.5 s with period -1 makes one firing that each keystroke pushes back:
            // with keys 0.2 s apart, the count updates once, 0.5 s after the last key.
            _updateKeywordCountTimer.Change(TimeSpan.FromSeconds(0.5),TimeSpan.FromMilliseconds(-1));
        }
    }
}
