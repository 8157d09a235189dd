/*
 * Hosts the form for one keyword-monitoring task: the user enters keywords, one domain or URL, an
 * optional BaiduXzh value, a search position and search engines, and saving builds a
 * KeywordMonitorModel and sends it to Service.EditKeywordMonitor on a background task. Keywords
 * can be typed, merged in from a text file, exported, or generated in the KeywordsAddByCategory
 * dialog, which is pre-filled from and then updates _metaKeywords. Every text change restarts a
 * one-shot timer so the keyword count is recomputed only after typing pauses. SaveCompleteCallback
 * reports true after a successful save and false when the draft button is pressed.
 */
using Microsoft.Win32;
using Newtonsoft.Json;
using LandaNix.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace LandaNix.Seo
{
    /// <summary>
    /// Monitor.xaml 的交互逻辑
    /// </summary>
    public partial class Monitor : ScrollViewer
    {
        #region 属性
        /// <summary>
        /// Invoked with true after the service reports success and with false from the draft
        /// button; it may be null, so both callers check it first.
        /// </summary>
        public Action<bool> SaveCompleteCallback { get; internal set; }
        #endregion

        #region 字段
        /// <summary>
        /// Remembered region, prefix, primary and suffix choices used to pre-fill the keyword
        /// generator and extended with what the user picks there; while it is null that step is
        /// skipped.
        /// </summary>
        private MetaKeywordsModel _metaKeywords;
        /// <summary>
        /// One-shot debounce timer for the keyword count, created without a due time so it stays
        /// idle until SyncKeywordCount arms it.
        /// </summary>
        private Timer _updateKeywordCountTimer;
        private int _id;
        private bool _isReadOnly;
        #endregion

        #region 构造方法
        public Monitor()
        {
            InitializeComponent();

            this.Loaded += (sender, e) =>
                {
                    this.TxtKeywords.Focus();
                };
            // The callback runs on a thread-pool thread, so the count is read from and written to
            // the text boxes through the Dispatcher rather than directly.
            this._updateKeywordCountTimer = new Timer(s =>
                {
                    this.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            int count= BusinessHelper.GetKeywordList(this.TxtKeywords.Text).Count;
                            this.TxtKeywordsCount.Text = count.ToString();
                        }));
                });
        }
        #endregion

        #region 关闭窗口
        public void Closing(System.ComponentModel.CancelEventArgs e)
        {
           
        }
        #endregion
        
        #region 事件
        private void BtnSave_Click(object sender, RoutedEventArgs e)
        {
            // GetModel has already shown a message when it returns null, so this handler simply
            // stops.
            var model = this.GetModel();
            if (model == null)
                return;

            ThirdLevelMenuButtonDialog.SetLoadingMaskVisible(this, true);
            // The service call runs on CustomTaskScheduler.Current to keep the UI free, while the
            // continuation uses the scheduler captured here on the UI thread so it can hide the
            // mask and show dialogs.
            Task.Factory
                .StartNew(() =>
                {
                    return Service.EditKeywordMonitor(model);
                }, CancellationToken.None, TaskCreationOptions.None, CustomTaskScheduler.Current)
                .ContinueWith(t =>
                {
                    ThirdLevelMenuButtonDialog.SetLoadingMaskVisible(this, false);
                    var result = t.Result;
                    if (result.IsSuccess)
                    {
                        var res = result.Data;
                        // Shows the success and skip counts from the service result before
                        // notifying the owner.
                        ThirdLevelMenuButtonDialog.ShowItemsCount(this, "任务", "保存", res.SuccessCount, res.SkipCount);
                        if (this.SaveCompleteCallback != null)
                            this.SaveCompleteCallback(true);
                    }
                    else
                    {
                        ThirdLevelMenuButtonDialog.ShowErrorMessage(this, result.Code, result.Msg);
                    }
                }, TaskScheduler.FromCurrentSynchronizationContext());            
        }

        private void BtnSaveDraft_Click(object sender, RoutedEventArgs e)
        {
            // Nothing is sent to the service here; the owner is only told that no save took place.
            if (this.SaveCompleteCallback != null)
                this.SaveCompleteCallback(false);
        }
        #endregion

        #region 获取编辑的数据
        /// <summary>
        /// 获取编辑的数据
        /// </summary>
        /// <returns>编辑的数据</returns>
        internal KeywordMonitorModel GetModel()
        {
            #region 获取关键词
            // Checks run in order (keywords, URL, position), and the first one that fails shows
            // its message and returns null.
            var keywords = this.TxtKeywords.Text == null ? null : this.TxtKeywords.Text.Trim();
            if (string.IsNullOrEmpty(keywords))
            {
                ThirdLevelMenuButtonDialog.ShowMessage(this, "请输入关键词！");
                return null;
            }
            #endregion

            #region 验证域名/网址
            string urlStr = this.TxtUrl.Text == null ? null : this.TxtUrl.Text.Trim();
            if (string.IsNullOrEmpty(urlStr))
            {
                ThirdLevelMenuButtonDialog.ShowMessage(this, "请输入域名/网址！");
                return null;
            }
            #endregion

            #region 验证查询范围
            var position = this.GetPosition();
            if (position == -1)
            {
                ThirdLevelMenuButtonDialog.ShowMessage(this, "请选择查询位置！");
                return null;
            }
            #endregion

            // A single-task model: IsBatch is false, the one URL is wrapped in a list, and the
            // keywords are split again by GetKeywordList instead of using the trimmed text.
            var model = new KeywordMonitorModel
            {
                Id = this._id,
                IsBatch = false,                
                KeywordList = this.GetKeywordList(),
                UrlList = new List<string> { urlStr },
                BaiduXzh = this.TxtBaiduXzh.Text == null ? null : this.TxtBaiduXzh.Text.Trim(),
                SearchPosition = position,
                SeList = this.GetSeList()
            };
            return model;
        }

        /// <summary>
        /// Turns checkbox positions into engine codes: the first six checkboxes in SeTypeWrapper
        /// map in order to 1, 2, 3, 5, 8 and 9, and any later checkboxes are ignored. For example,
        /// checking the second and fourth boxes gives [2, 5]. Returns an empty list when none is
        /// checked, which GetModel does not reject.
        /// </summary>
        private List<int> GetSeList()
        {
            var seList = new List<int>();
            var seArray = this.SeTypeWrapper.Children.OfType<CheckBox>().ToList();
            foreach (var item in seArray.Where(p => p.IsChecked == true).ToList())
            {
                var index = seArray.IndexOf(item);
                if (index == 0)
                    seList.Add(1);
                else if (index == 1)
                    seList.Add(2);
                else if (index == 2)
                    seList.Add(3);
                else if (index == 3)
                    seList.Add(5);
                else if (index == 4)
                    seList.Add(8);
                else if (index == 5)
                    seList.Add(9);
            }
            return seList;
        }

        /// <summary>
        /// Returns the 1-based position of the checked RadioButton in PositionTypeWrapper, so the
        /// third button gives 3, or -1 when none is checked.
        /// </summary>
        private int GetPosition()
        {
            var checkedIndex = this.PositionTypeWrapper.Children.OfType<RadioButton>().ToList().FindIndex(p => p.IsChecked == true);
            if (checkedIndex > -1)
                return (checkedIndex+1);
            return -1;
        }
                
        //批量生成关键词
        private void BtnAddKeywords_Click(object sender, RoutedEventArgs e)
        {
            // The current keywords are kept so the generated ones can be appended after them.
            var defaultKeywordList = this.GetKeywordList();
            var content = new KeywordsAddByCategory("", this.GetKeywordList()) { MaxKeywordsCount = Const.MaxKeywordCountKeywords, MaxGeneratedKeywordsCount = Const.MaxKeywordCountKeywords };
            // Generation-rule labels are reworded by replacing a fixed phrase, so the dialog
            // speaks of main keywords instead of product names.
            foreach (var item in content.GenerationRulesWrapper.Children.OfType<CheckBox>().ToList())
            {
                if (item.Content is string)
                    item.Content = ((string)item.Content).Replace("产品名称", "主关键词");
            }
            var dialogContext = content.ViewModel;
            if (this._metaKeywords != null)
            {
                if (this._metaKeywords.RegionList != null)
                {
                    // Regions, prefixes and suffixes are rebuilt the same way: saved entries come
                    // first and are pre-selected, followed by the dialog's own entries that are
                    // not saved (compared case-insensitively), which start unselected.
                    var otherRegions = dialogContext.Regions.Select(p => p.Name).Except(this._metaKeywords.RegionList, StringComparer.OrdinalIgnoreCase).ToList();
                    dialogContext.Regions.Clear();
                    foreach (var item in this._metaKeywords.RegionList)
                    {
                        dialogContext.Regions.Add(new TitleItem { Name = item, IsSelected = true });
                    }
                    foreach (var item in otherRegions)
                    {
                        dialogContext.Regions.Add(new TitleItem { Name = item });
                    }
                }

                if (this._metaKeywords.PrefixList != null)
                {
                    var otherPrefixes = dialogContext.Prefixes.Select(p => p.Name).Except(this._metaKeywords.PrefixList, StringComparer.OrdinalIgnoreCase).ToList();
                    dialogContext.Prefixes.Clear();
                    foreach (var item in this._metaKeywords.PrefixList)
                    {
                        dialogContext.Prefixes.Add(new TitleItem { Name = item, IsSelected = true });
                    }
                    foreach (var item in otherPrefixes)
                    {
                        dialogContext.Prefixes.Add(new TitleItem { Name = item });
                    }
                }

                if (this._metaKeywords.PrimaryList != null)
                {
                    // Primary keywords are fully replaced by the saved list, so the dialog's
                    // defaults are dropped.
                    dialogContext.PrimaryKeywords.Clear();
                    foreach (var item in this._metaKeywords.PrimaryList)
                    {
                        dialogContext.PrimaryKeywords.Add(new TitleItem { Name = item, IsSelected = true });
                    }
                }

                if (this._metaKeywords.SuffixList != null)
                {
                    var otherSuffixes = dialogContext.Suffixes.Select(p => p.Name).Except(this._metaKeywords.SuffixList, StringComparer.OrdinalIgnoreCase).ToList();
                    dialogContext.Suffixes.Clear();
                    foreach (var item in this._metaKeywords.SuffixList)
                    {
                        dialogContext.Suffixes.Add(new TitleItem { Name = item, IsSelected = true });
                    }
                    foreach (var item in otherSuffixes)
                    {
                        dialogContext.Suffixes.Add(new TitleItem { Name = item });
                    }
                }
            }

            var dialogResult = ThirdLevelMenuButtonDialog.ShowDialog("", content, new Thickness(20, 20, 20, 10), true, System.Windows.SizeToContent.Manual, 950, 670);
            if (dialogResult == true)
            {
                var selectedKeywords = content.Keywords;

                // Generated keywords are appended without removing duplicates, unlike the import
                // path, which deduplicates.
                this.TxtKeywords.Text = string.Join(Environment.NewLine, defaultKeywordList.Concat(selectedKeywords));

                if (this._metaKeywords != null)
                {
                    // Each saved list gains the selected entries that appear in a generated
                    // keyword in the matching place: regions at the start, prefixes anywhere,
                    // primary keywords and suffixes at the end. Union removes duplicates
                    // case-insensitively and keeps saved entries first. For example, region
                    // "Beijing" and keyword "Beijing phone repair" add "Beijing", while "Shanghai"
                    // is not added.
                    this._metaKeywords.RegionList = this._metaKeywords.RegionList.Union(dialogContext.Regions.Where(p => p.IsSelected && selectedKeywords.Any(q => q.StartsWith(p.Name, StringComparison.OrdinalIgnoreCase))).Select(p => p.Name).ToList(), StringComparer.OrdinalIgnoreCase).ToList();
                    this._metaKeywords.PrefixList = this._metaKeywords.PrefixList.Union(dialogContext.Prefixes.Where(p => p.IsSelected && selectedKeywords.Any(q => q.IndexOf(p.Name, StringComparison.OrdinalIgnoreCase) > -1)).Select(p => p.Name).ToList(), StringComparer.OrdinalIgnoreCase).ToList();
                    this._metaKeywords.PrimaryList = this._metaKeywords.PrimaryList.Union(dialogContext.PrimaryKeywords.Where(p => p.IsSelected && selectedKeywords.Any(q => q.EndsWith(p.Name, StringComparison.OrdinalIgnoreCase))).Select(p => p.Name).ToList(), StringComparer.OrdinalIgnoreCase).ToList();
                    this._metaKeywords.SuffixList = this._metaKeywords.SuffixList.Union(dialogContext.Suffixes.Where(p => p.IsSelected && selectedKeywords.Any(q => q.EndsWith(p.Name, StringComparison.OrdinalIgnoreCase))).Select(p => p.Name).ToList(), StringComparer.OrdinalIgnoreCase).ToList();
                }
            }
        }

        //导入关键词
        private void BtnImportKeywords_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new OpenFileDialog() { Filter = "文本文件(*.txt)|*.txt" };
            var dialogResult = dialog.ShowDialog();
            if (dialogResult == true)
            {
                try
                {
                    // The encoding comes from Util.GetEncoding so files are not all read with one
                    // fixed encoding.
                    var encoding = Util.GetEncoding(dialog.FileName);
                    var content = System.IO.File.ReadAllText(dialog.FileName, encoding);
                    var defaultKeywordList = this.GetKeywordList();
                    var addKeywordList = BusinessHelper.GetKeywordList(content);
                    // Union keeps the existing keywords first and adds only new ones, compared
                    // case-insensitively. For example, existing "a, B" plus file "b, c" gives "a,
                    // B, c".
                    this.TxtKeywords.Text = string.Join(Environment.NewLine, defaultKeywordList.Union(addKeywordList, StringComparer.OrdinalIgnoreCase));
                }
                catch (Exception ex)
                {
                    // A failed read or parse is logged and then reported to the user, and the text
                    // box is left as it was.
                    Logger.LogException(ex);

                    ThirdLevelMenuButtonDialog.ShowMessage(this, "关键词导入失败！");
                }
            }
        }

        //导出关键词
        private void BtnExportKeywords_Click(object sender, RoutedEventArgs e)
        {
            // The default file name carries a timestamp down to hundredths of a second, so
            // repeated exports get different suggested names.
            var dialog = new SaveFileDialog() { Filter = "文本文件(*.txt)|*.txt", FileName = string.Format("关键词{0:yyyyMMddHHmmssff}.txt", DateTime.Now) };
            var dialogResult = dialog.ShowDialog();
            if (dialogResult == true)
            {
                try
                {
                    // Writes the raw text box content as it is, without the splitting or
                    // deduplication used elsewhere.
                    System.IO.File.WriteAllText(dialog.FileName, this.TxtKeywords.Text);
                }
                catch (Exception)
                {
                    ThirdLevelMenuButtonDialog.ShowMessage(this, "关键词导出失败！");
                }
            }
        }

        private List<string> GetKeywordList()
        {
            // The keyword box is split by BusinessHelper.GetKeywordList, the same splitter used by
            // the debounced count.
            return BusinessHelper.GetKeywordList(this.TxtKeywords.Text);
        }
                
        private void TxtKeywords_TextChanged(object sender, TextChangedEventArgs e)
        {
            this.SyncKeywordCount();
        }

        private void SyncKeywordCount()
        {
            // Each call restarts the 0.5-second countdown with an infinite period, so during rapid
            // typing the count is computed once, half a second after the last change.
            this._updateKeywordCountTimer.Change(TimeSpan.FromSeconds(0.5), TimeSpan.FromMilliseconds(-1));
        }
        #endregion
    }//end class
}//end namespace
