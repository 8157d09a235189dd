/*
 * Shows Baidu index figures for a list of keywords in a data grid. Keywords come either from a
 * KeywordFilter dialog or from an imported text file. Both paths end in RefreshList, which queries
 * the service off the UI thread and then, back on the UI thread, ranks the rows and writes them
 * into the view model's Records collection in place. Export writes those records to an .xls file,
 * and copy puts their keywords on the clipboard, so both act on whatever the last successful query
 * left in Records. A five-second DispatcherTimer is restarted by each query and stopped on unload.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Xceed.Wpf.Toolkit.Core.Utilities;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using LandaNix.Model;
using System.Data;
using Microsoft.Win32;
using System.IO;

namespace LandaNix.Seo
{
    /// <summary>
    /// BaiduIndexList.xaml 的交互逻辑
    /// </summary>
    public partial class BaiduIndexList : Grid, IRefreshable
    {
        /// <summary>
        /// Created once in the constructor and also set as DataContext there, so the bindings and
        /// the code here share the same Records collection.
        /// </summary>
        private BaiduIndexListViewModel _viewModel;
        /// <summary>
        /// Restarted by each RefreshList call that shows the loading mask; its Tick handler acts
        /// only while _timerEnabled is true.
        /// </summary>
        private DispatcherTimer _timer = new DispatcherTimer();
        private bool _timerEnabled;

        public BaiduIndexList()
        {
            InitializeComponent();
            this.DataContext =  _viewModel = new BaiduIndexListViewModel();
            _timer.Tick += this.UpdateList_Tick;
            _timer.Interval = TimeSpan.FromSeconds(5);
        }

        /// <summary>
        /// Returns at once while _timerEnabled is false, which RefreshList sets after every
        /// successful query; otherwise it only writes a log line, and only while the control is
        /// visible.
        /// </summary>
        private void UpdateList_Tick(object sender, EventArgs e)
        {
            if (!_timerEnabled)
            {
                return;
            }
            if (this.Visibility == Visibility.Visible)
            {
                Logger.Log("Timer Update.", true);
            }
        }

        /// <summary>
        /// Satisfies IRefreshable; it neither reloads data nor invokes completedCallback.
        /// </summary>
        public void Refresh(System.Action completedCallback = null)
        {
        }


        /// <summary>
        /// Queries the index figures for keywordList and rebuilds the grid. With showLoading true,
        /// which both button paths use, it shows the loading mask, restarts the timer, reports
        /// errors and scrolls to the top; with false the update is silent and failures are not
        /// shown.
        /// </summary>
        private void RefreshList(List<string> keywordList, bool showLoading = true)
        {
            var queryModel = new BaiduIndexQueryModel()
            {
                KeywordList = keywordList
            };
            if (showLoading)
            {
                // Stop then Start resets the five-second interval, so the next tick is counted
                // from this query.
                _timer.Stop();
                _timer.Start();
                ThirdLevelMenuButtonDialog.SetLoadingMaskVisible(this, true);
            }
            // The service call runs on CustomTaskScheduler.Current; the continuation uses the
            // synchronization context captured here on the UI thread, so it may touch controls and
            // the ObservableCollection.
            Task.Factory.StartNew(() =>
            {
                return Service.GetKeywordBaiduIndexList(queryModel);
            }, System.Threading.CancellationToken.None, TaskCreationOptions.None, CustomTaskScheduler.Current)
                .ContinueWith(t =>
                {
                    if (showLoading)
                    {
                        // The mask is hidden before the result is checked, so it clears on both
                        // success and failure.
                        ThirdLevelMenuButtonDialog.SetLoadingMaskVisible(this, false);
                    }
                    var retObj = t.Result;
                    if (retObj.IsSuccess)
                    {
                        var dataPageModel = retObj.Data;
                        _viewModel.TotalCount = dataPageModel.Total;
                        // The header shows the server's total, e.g. 关键词【12】 when Total is 12.
                        this.ColumnKeyword.Header = $"关键词【{_viewModel.TotalCount}】";
                        BaiduIndexSearchResultRecord[] page = dataPageModel.Rows;
                        if (page.Length == 0)
                        {
                            this.SetUnavailableInfo("暂无数据");
                        }
                        else
                        {
                            this.ClearUnavailableInfo();
                        }
                        // Ranks by combined index, highest first, then by Id ascending; null
                        // indexes compare lowest and so sort last. Example: combined values 500,
                        // null, 1200 become 1200, 500, null, numbered Index 1, 2, 3.
                        page = page.OrderByDescending(p => p.PcAndMobileIndex).ThenBy(p => p.Id).ToArray();
                        for (int i = 0; i < page.Length; i++)
                        {
                            page[i].Index = i + 1;
                        }
                        var newTotalCount = dataPageModel.Total;
                        // Resizes Records to Total by trimming from the end or appending blank
                        // items, so existing item objects are reused and updated in place rather
                        // than the collection being replaced. Example: 8 old rows and Total 5 drop
                        // the last 3; 2 old rows and Total 5 add 3.
                        while (_viewModel.Records.Count > newTotalCount)
                        {
                            _viewModel.Records.RemoveAt(_viewModel.Records.Count - 1);
                        }
                        var supplementCount = newTotalCount - _viewModel.Records.Count;
                        for (int i = 0; i < supplementCount; i++)
                        {
                            _viewModel.Records.Add(new BaiduIndexRecordInfo());
                        }
                        _timerEnabled = false;
                        // Copies ranked row i into item i; this relies on Rows holding at least
                        // Total entries.
                        for (int i = 0; i < newTotalCount; i++)
                        {
                            var row = page[i];
                            var record = _viewModel.Records[i];
                            record.Index = row.Index;
                            record.Id = row.Id;
                            record.Keyword = row.Keyword;
                            record.PcAndMobileIndex = row.PcAndMobileIndex;
                            record.PcIndex = row.PcIndex;
                            record.MobileIndex = row.MobileIndex;
                            // A missing figure is shown and exported as "--".
                            record.PcAndMobileIndexDesc = row.PcAndMobileIndex?.ToString() ?? "--";
                            record.PcIndexDesc = row.PcIndex?.ToString() ?? "--";
                            record.MobileIndexDesc = row.MobileIndex?.ToString() ?? "--";
                        }
                        if (showLoading)
                        {
                            // Finds the ScrollViewer inside the grid's visual tree and returns it
                            // to the first row; the null-conditional call skips this when none is
                            // found.
                            var scrollViewer = TreeHelper.FindChild<ScrollViewer>(this.DataGridMain);
                            scrollViewer?.ScrollToTop();
                        }
                    }
                    else
                    {
                        // Failures surface only on the loading path; a silent refresh that fails
                        // leaves the previous rows untouched.
                        if (showLoading)
                        {
                            ThirdLevelMenuButtonDialog.ShowErrorMessage(this, retObj.Code, retObj.Msg, "");
                        }
                    }
                }, TaskScheduler.FromCurrentSynchronizationContext());
        }

        /// <summary>
        /// Opens the keyword filter dialog. Its callback closes the dialog with the result flag and
        /// queries the keyword list only when the flag is true and GetModel returns a model.
        /// </summary>
        private void BtnAdd_Click(object sender, RoutedEventArgs e)
        {
            Keywords.KeywordFilter content = new Keywords.KeywordFilter();
            content.SaveCompleteCallback = r =>
            {
                ThirdLevelMenuButtonDialog.Close(content, r);
                if (r)
                {
                    var model = content.GetModel();
                    if (model == null)
                    {
                        return;
                    }
                    RefreshList(model.KeywordList);
                }
            };
            ThirdLevelMenuButtonDialog.ShowDialog("百度指数查询", content, SizeToContent.WidthAndHeight);
        }


        /// <summary>
        /// Writes the current Records, in grid order, to an .xls file the user picks.
        /// </summary>
        private void BtnExport_Click(object sender, RoutedEventArgs e)
        {
            var rawRecords = this._viewModel.Records;
            if (rawRecords.Count == 0)
            {
                ThirdLevelMenuButtonDialog.ShowMessage(this, "当前无记录！", true);
                return;
            }
            // The prefix serves both as the start of the default file name, followed by a
            // millisecond timestamp, and as the name passed to NPOIHelper.Export.
            string fileNamePrefix = "百度指数查询";
            // 配置导出对话框
            var dlg = new SaveFileDialog
            {
                Filter = "Excel 文件(*.xls)|*.xls",
                FileName = string.Format("{0}{1:yyyyMMddHHmmssfff}.xls", fileNamePrefix, DateTime.Now)
            };
            var showDialogResult = dlg.ShowDialog();
            // 处理导出对话框选择的文件
            if (showDialogResult == true)
            {
                // Any exception from building the table or writing the file is shown to the user
                // with its message instead of propagating.
                try
                {
                    DataTable dt = new DataTable();
                    // 定义表头
                    dt.Columns.Add(new DataColumn("序号", typeof(string)));
                    dt.Columns.Add(new DataColumn("关键词", typeof(string)));
                    dt.Columns.Add(new DataColumn("PC+移动", typeof(string)));
                    dt.Columns.Add(new DataColumn("PC", typeof(string)));
                    dt.Columns.Add(new DataColumn("移动", typeof(string)));
                    // 记录导出内容
                    int index = 0;
                    foreach (var record in rawRecords)
                    {
                        // Reset for each row, so every record fills columns 0 to 4 by position,
                        // matching the header order above.
                        index = 0;
                        #region 写入Excel
                        DataRow dr = dt.NewRow();
                        dr[index++] = record.Index;
                        dr[index++] = record.Keyword;
                        dr[index++] = record.PcAndMobileIndexDesc;
                        dr[index++] = record.PcIndexDesc;
                        dr[index++] = record.MobileIndexDesc;
                        dt.Rows.Add(dr);
                        #endregion
                    }
                    // 导出数据
                    NPOIHelper.Export(dt, fileNamePrefix, dlg.FileName);
                }
                catch (Exception ex)
                {
                    ThirdLevelMenuButtonDialog.ShowMessage(this, fileNamePrefix + "导出失败！", ex.Message, false);
                }
            }
        }

        /// <summary>
        /// Stops ticks while the control is out of the visual tree.
        /// </summary>
        private void Grid_Unloaded(object sender, RoutedEventArgs e)
        {
            if (_timer.IsEnabled)
            {
                _timer.Stop();
            }
        }

        private void Grid_Loaded(object sender, RoutedEventArgs e)
        {
            if (_timer.IsEnabled)
            {
                _timer.Start();
            }
        }

        private void ClearUnavailableInfo()
        {
            GridUnavailable.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Shows the GridUnavailable panel with the given message; RefreshList uses it for an empty
        /// result and hides it otherwise.
        /// </summary>
        private void SetUnavailableInfo(string text)
        {
            GridUnavailable.Visibility = Visibility.Visible;
            TxtUnavailableText.Text = text;
        }

        private void DataGridMain_Sorting(object sender, DataGridSortingEventArgs e)
        {
        }

        private void BtnCopy_Click(object sender, RoutedEventArgs e)
        {
            // Puts one keyword per line on the clipboard, in the current Records order.
            Clipboard.SetText(string.Join(Environment.NewLine, _viewModel.Records.Select(p => p.Keyword)));
            ThirdLevelMenuButtonDialog.ShowMessage(this, "复制成功！", true);
        }

        private void BtnImport_Click(object sender, RoutedEventArgs e)
        {
            var dlg = new OpenFileDialog { Filter = "文本文件(*.txt)|*.txt" };
            var showDialogResult = dlg.ShowDialog();
            if (showDialogResult == true)
            {
                try
                {
                    // Reads the file with the encoding Util.GetEncoding picks for it, then splits
                    // the text into keywords with BusinessHelper.GetKeywordList.
                    var fileEncoding = Util.GetEncoding(dlg.FileName);
                    var keywordList = BusinessHelper.GetKeywordList(File.ReadAllText(dlg.FileName, fileEncoding));
                    // An empty list stops here with a message and leaves the current rows
                    // unchanged.
                    if (keywordList.Count == 0)
                    {
                        ThirdLevelMenuButtonDialog.ShowMessage(this, "关键词为空！", false);
                        return;
                    }
                    RefreshList(keywordList);
                }
                catch (Exception ex)
                {
                    // Read or parse failures are logged in full, but the user sees only a generic
                    // message.
                    Logger.LogException(ex);
                    ThirdLevelMenuButtonDialog.ShowMessage(this, "关键词导入失败！", false);
                }
            }
        }
    }
    /// <summary>
    /// One grid row. Each property except Id raises PropertyChanged, so RefreshList can overwrite
    /// an existing item and the bound row updates without any change to the collection.
    /// </summary>
    public class BaiduIndexRecordInfo : ViewModelBase
    {
        private int _index;
        public int Index
        {
            get
            {
                return _index;
            }
            set
            {
                _index = value;
                OnPropertyChanged(nameof(Index));
            }
        }
        public int Id { get; set; }
        private string _keyword;
        public string Keyword
        {
            get
            {
                return _keyword;
            }
            set
            {
                _keyword = value;
                OnPropertyChanged(nameof(Keyword));
            }
        }
        /// <summary>
        /// Raw figures are nullable; the matching Desc strings below carry the display text, with
        /// "--" for null.
        /// </summary>
        private int? _pcAndMobileIndex;
        public int? PcAndMobileIndex
        {
            get
            {
                return _pcAndMobileIndex;
            }
            set
            {
                _pcAndMobileIndex = value;
                OnPropertyChanged(nameof(PcAndMobileIndex));
            }
        }
        private int? _pcIndex;
        public int? PcIndex
        {
            get
            {
                return _pcIndex;
            }
            set
            {
                _pcIndex = value;
                OnPropertyChanged(nameof(PcIndex));
            }
        }
        private int? _mobileIndex;
        public int? MobileIndex
        {
            get
            {
                return _mobileIndex;
            }
            set
            {
                _mobileIndex = value;
                OnPropertyChanged(nameof(MobileIndex));
            }
        }

        private string _pcAndMobileIndexDesc;
        public string PcAndMobileIndexDesc
        {
            get
            {
                return _pcAndMobileIndexDesc;
            }
            set
            {
                _pcAndMobileIndexDesc = value;
                OnPropertyChanged(nameof(PcAndMobileIndexDesc));
            }
        }
        private string _pcIndexDesc;
        public string PcIndexDesc
        {
            get
            {
                return _pcIndexDesc;
            }
            set
            {
                _pcIndexDesc = value;
                OnPropertyChanged(nameof(PcIndexDesc));
            }
        }
        private string _mobileIndexDesc;
        public string MobileIndexDesc
        {
            get
            {
                return _mobileIndexDesc;
            }
            set
            {
                _mobileIndexDesc = value;
                OnPropertyChanged(nameof(MobileIndexDesc));
            }
        }
    }
    /// <summary>
    /// Holds the state that BaiduIndexList binds to and fills.
    /// </summary>
    internal class BaiduIndexListViewModel : ViewModelBase
    {
        private ObservableCollection<BaiduIndexRecordInfo> _records = new ObservableCollection<BaiduIndexRecordInfo>();
        /// <summary>
        /// Getter-only, so the same collection instance stays bound for the control's lifetime and
        /// is only ever mutated.
        /// </summary>
        public ObservableCollection<BaiduIndexRecordInfo> Records
        {
            get
            {
                return _records;
            }
        }
        private int _pageIndex = 1;
        public int PageIndex
        {
            get
            {
                return _pageIndex;
            }
            set
            {
                _pageIndex = value;
                OnPropertyChanged(nameof(PageIndex));
            }
        }
        private int _pageSize = Const.DefaultPageSize;
        public int PageSize
        {
            get
            {
                return _pageSize;
            }
            set
            {
                _pageSize = value;
                OnPropertyChanged(nameof(PageSize));
            }
        }
        private int _totalCount;
        public int TotalCount
        {
            get
            {
                return _totalCount;
            }
            set
            {
                _totalCount = value;
                OnPropertyChanged(nameof(TotalCount));
                // The pager shows only when the total exceeds one page; with a PageSize of 20, a
                // total of 25 gives Visible and 20 gives Collapsed.
                this.DataPagerVisibility = value > PageSize ? Visibility.Visible : Visibility.Collapsed;
            }
        }
        private Visibility _dataPagerVisibility;
        public Visibility DataPagerVisibility
        {
            get
            {
                return _dataPagerVisibility;
            }
            set
            {
                _dataPagerVisibility = value;
                OnPropertyChanged(nameof(DataPagerVisibility));
            }
        }
    }
}
