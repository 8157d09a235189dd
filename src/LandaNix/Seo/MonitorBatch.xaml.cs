/*
 * A WPF scroll panel for building a batch keyword-monitoring task from two text boxes (keywords
 * and domains or URLs), a set of search-engine checkboxes and a group of position radio buttons.
 * Each text change restarts a one-shot timer, and half a second after typing stops the matching
 * count label is refreshed on the UI thread. Saving validates the inputs into a model and sends it
 * to the service on a background task. The continuation then hides the loading mask, shows saved
 * and skipped counts or an error, and reports success through the callback.
 */
using Newtonsoft.Json;
using LandaNix.Model;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Resources;
using Xceed.Wpf.Toolkit;
using Xceed.Wpf.Toolkit.Core;
using Xceed.Wpf.Toolkit.Core.Utilities;

namespace LandaNix.Seo
{
    /// <summary>
    /// MonitorBatch.xaml 的交互逻辑
    /// </summary>
    public partial class MonitorBatch : ScrollViewer
    {
        /// <summary>
        /// Invoked with true after a successful service save and with false by the draft button; it
        /// may be null.
        /// </summary>
        public Action<bool> SaveCompleteCallback { get; internal set; }

        /// <summary>关键词数统计</summary>
        private Timer _updateKeywordCountTimer;
        private Timer _updateUrlCountTimer;
        /// <summary>
        /// Copied into the model's Id when a model is built.
        /// </summary>
        private int _id;

        /// <summary>
        /// User control constructor
        /// </summary>
        public MonitorBatch()
        {

            InitializeComponent();

            Loaded += (sender, e) =>
            {
                TxtKeywords.Focus();
            };

            //关键词计数
            _updateKeywordCountTimer = new Timer(delegate
            {
                // The timer fires on a thread-pool thread, so reading the text box and writing the
                // label are marshalled to the UI dispatcher.
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    var count = BusinessHelper.GetKeywordList(TxtKeywords.Text, false).Count;
                    TxtKeywordsCount.Text = count.ToString();
                }));
            });

            //域名计数
            _updateUrlCountTimer = new Timer(delegate
            {
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    var count = BusinessHelper.GetKeywordList(TxtUrls.Text, false).Count;
                    TxtUrlsCount.Text = count.ToString();
                }));
            });
        }

        public void Closing(System.ComponentModel.CancelEventArgs e)
        {
        }

        private void BtnSave_Click(object sender, RoutedEventArgs e)
        {
            var model = GetModel();
            if (model == null)
            {
                return;
            }

            // The mask stays up until the continuation below clears it, whether the save succeeded
            // or not.
            ThirdLevelMenuButtonDialog.SetLoadingMaskVisible(this, true);
            Task.Factory.StartNew(() =>
            {
                return Service.EditKeywordMonitor(model);
            }, CancellationToken.None, TaskCreationOptions.None, CustomTaskScheduler.Current)
            .ContinueWith(t =>
            {
                // This continuation runs on the synchronization context captured at click time, so
                // touching controls here is allowed.
                ThirdLevelMenuButtonDialog.SetLoadingMaskVisible(this, false);
                var result = t.Result;
                if (result.IsSuccess)
                {
                    var data = result.Data;
                    ThirdLevelMenuButtonDialog.ShowItemsCount(this, "任务", "保存", data.SuccessCount, data.SkipCount, true);

                    SaveCompleteCallback?.Invoke(true);
                }
                else
                {
                    ThirdLevelMenuButtonDialog.ShowErrorMessage(this, result.Code, result.Msg, "");
                }
            }, TaskScheduler.FromCurrentSynchronizationContext());

        }

        private void BtnSaveDraft_Click(object sender, RoutedEventArgs e)
        {
            // No model is built or sent here; the caller only learns that a draft save was
            // requested.
            SaveCompleteCallback?.Invoke(false);
        }

        /// <summary>
        /// Returns null after showing a message for the first failed check, in the order keywords,
        /// URLs, position; keywords or URLs that are only whitespace count as empty.
        /// </summary>
        internal KeywordMonitorModel GetModel()
        {
            if (string.IsNullOrEmpty(this.TxtKeywords.Text?.Trim()))
            {
                ThirdLevelMenuButtonDialog.ShowMessage(this, "请输入关键词！", false);
                return null;
            }

            if (string.IsNullOrEmpty(this.TxtUrls.Text?.Trim()))
            {
                ThirdLevelMenuButtonDialog.ShowMessage(this, "请输入域名/网址！", false);
                return null;
            }

            if (GetPosition() == -1)
            {
                ThirdLevelMenuButtonDialog.ShowMessage(this, "请选择查询位置！", false);
                return null;
            }

            return new KeywordMonitorModel()
            {
                Id = _id,
                IsBatch = true,
                KeywordList = GetKeywordList(),
                UrlList = GetUrlList(),
                SearchPosition = GetPosition(),
                SeList = GetSeList()
            };
        }

        private List<int> GetSeList()
        {
            var list = new List<int>();
            // Indexes count CheckBox children only, so other child types do not shift the mapping
            // 0→1, 1→2, 2→3, 3→5, 4→8, 5→9; for example, checking the first and fourth boxes gives
            // [1, 5]. A seventh or later box adds nothing.
            var listCheckBox = SeTypeWrapper.Children.OfType<CheckBox>().ToList();
            var checkedList = listCheckBox.Where(p => p.IsChecked == true).ToList();
            foreach (var item in checkedList)
            {
                var index = listCheckBox.IndexOf(item);
                if (index == 0)
                {
                    list.Add(1);
                }
                else if (index == 1)
                {
                    list.Add(2);
                }
                else if (index == 2)
                {
                    list.Add(3);
                }
                else if (index == 3)
                {
                    list.Add(5);
                }
                else if (index == 4)
                {
                    list.Add(8);
                }else if (index == 5)
                {
                    list.Add(9);
                }
            }
            return list;
        }

        private int GetPosition()
        {
            // Uses the first checked radio button and makes it 1-based, so the second button gives
            // 2; when none is checked the result is -1.
            var index = PositionTypeWrapper.Children.OfType<RadioButton>().ToList().FindIndex(p => p.IsChecked == true);
            if (index > -1)
            {
                return index + 1;
            }
            return -1;
        }

        private List<string> GetKeywordList()
        {
            // Uses the same parsing as the count timer, so the count shown matches the number of
            // keywords submitted.
            return BusinessHelper.GetKeywordList(this.TxtKeywords.Text, false);
        }

        private List<string> GetUrlList()
        {
            return BusinessHelper.GetKeywordList(this.TxtUrls.Text, false);
        }

        private void TxtKeywords_TextChanged(object sender, TextChangedEventArgs e)
        {
            SyncKeywordCount();
        }

        private void SyncKeywordCount()
        {
            // A due time of 0.5 s with a period of -1 makes the timer fire once, and each
            // keystroke pushes that time back, so the count is recomputed only after typing
            // pauses.
            _updateKeywordCountTimer.Change(TimeSpan.FromSeconds(.5), TimeSpan.FromMilliseconds(-1));
        }

        private void TxtUrls_TextChanged(object sender, TextChangedEventArgs e)
        {
            SyncUrlCount();
        }

        private void SyncUrlCount()
        {
            // Debounces the URL count in the same way as the keyword count.
            _updateUrlCountTimer.Change(TimeSpan.FromSeconds(.5), TimeSpan.FromMilliseconds(-1));
        }
    }
}
