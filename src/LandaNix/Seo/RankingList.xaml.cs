/*
 * Shows one task's keyword ranking results in a paged list, filtered by search engine, ranking
 * position and a keyword typed into TxtKeyword. Each load goes through RefreshList, which calls
 * the service on CustomTaskScheduler.Current and applies the result on the UI thread: per-engine
 * counts, a completion percentage, paging totals, and rows rebuilt as RankingRecordInfo items in
 * the view model's Records. Filter changes, the search button and Enter call Refresh, which goes
 * back to page 1 first. While the server reports the keyword check as incomplete, a five-second
 * timer quietly reloads the current page; export fetches every matching row and writes it to an
 * .xls file.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Threading;
using Microsoft.Win32;
using LandaNix.Model;

namespace LandaNix.Seo
{
    /// <summary>
    /// RankingList.xaml 的交互逻辑
    /// </summary>
    public partial class RankingList : Grid, IRefreshable
    {
        /// <summary>
        /// The same instance is the control's DataContext, so XAML bindings and this code-behind
        /// share one view model.
        /// </summary>
        private RankingListViewModel _viewModel;
        private bool _isInitialized = false;
        private DispatcherTimer _timer = null;

        /// <summary>
        /// Choices for ComboboxSeType, shared by every instance. Code is the value sent to the
        /// service, and "0" is also the fallback sent when nothing is selected; the other codes are
        /// the SeType values RefreshList looks up in the per-engine counts.
        /// </summary>
        private static List<CodeNamePair> _SearchEngineList = new List<CodeNamePair>()
        {
            new CodeNamePair(){ Name="搜索引擎", Code="0"},
            new CodeNamePair(){ Name="百度", Code="1"},
            new CodeNamePair(){ Name="手机百度", Code="2"},
            new CodeNamePair(){ Name="360搜索", Code="3"},
            new CodeNamePair(){ Name="搜狗搜索", Code="5"},
            new CodeNamePair(){ Name="神马搜索", Code="8"},
            new CodeNamePair(){ Name="今日头条", Code="9"}
        };

        /// <summary>
        /// Choices for ComboboxPosition; as with the engine list, Code "0" is the first entry and
        /// the fallback for a null selection.
        /// </summary>
        private static List<CodeNamePair> _PositionList = new List<CodeNamePair>()
        {
            new CodeNamePair(){ Name="排名位置", Code="0"},
            new CodeNamePair(){ Name="首页", Code="1"},
            new CodeNamePair(){ Name="前3页", Code="2"},
            new CodeNamePair(){ Name="前5页", Code="3"},
            new CodeNamePair(){ Name="前10页", Code="4"},
            new CodeNamePair(){ Name="前20页", Code="5"},
        };

        /// <summary>
        /// Set to true only in RefreshList, when the server reports KeywordComplete below a
        /// positive KeywordTotal. While it is false each tick returns at once, so polling stops
        /// after any successful load that shows the check finished or has no keywords.
        /// </summary>
        private bool _timerEnabled = false ;

        /// <summary>
        /// Passed to every service request; set by the int constructor and otherwise left at 0.
        /// </summary>
        public int TaskId { get; set; }

        /// <summary>
        /// Last engine index seen by the selection handler. It starts at 0, so when Refresh moves
        /// an unselected (-1) combo to 0 the resulting SelectionChanged does not start a second
        /// reload.
        /// </summary>
        private int _searchEngineSelectedIndex = 0;

        /// <summary>
        /// Same role for ComboboxPosition.
        /// </summary>
        private int _positionSelectedIndex = 0;

        public RankingList()
        {
           
            InitializeComponent();
            this.DataContext = _viewModel = new RankingListViewModel();
            ComboboxSeType.ItemsSource = _SearchEngineList;
            ComboboxPosition.ItemsSource = _PositionList;
            ComboboxSeType.DataContext = this.DataContext;
            ComboboxPosition.DataContext = this.DataContext;
            // The timer is started on Loaded and stopped on Unloaded; a tick reloads only when
            // _timerEnabled is set and the control is visible.
            _timer = new DispatcherTimer();
            _timer.Tick += _timer_Tick;
            _timer.Interval = TimeSpan.FromSeconds(5);
        }

        public RankingList(int taskId):this()
        {
            this.TaskId = taskId;
        }

        /// <summary>
        /// A quiet reload of the page in view: showLoadingMask is false, so there is no mask and a
        /// failed request shows no error dialog and leaves the old rows in place.
        /// </summary>
        private void _timer_Tick(object sender, EventArgs e)
        {
            if (!_timerEnabled)
            {
                return;
            }
            if (this.Visibility == System.Windows.Visibility.Visible)
            {
                Logger.Log("  RankingList Timer Update.",true);
                RefreshList(_viewModel.PageIndex,false);
            }
        }

        /// <summary>
        /// IRefreshable entry point: moves focus to the keyword box, then reloads from page 1 with
        /// the loading mask through Initialize.
        /// </summary>
        public void Refresh(Action completedCallback = null)
        {
            TxtKeyword.Focus();
            if (!_isInitialized)
            {
                _isInitialized = true;
            }
            Initialize();
        }

        private void Initialize()
        {
            Refresh(true);
        }

        /// <summary>
        /// Unselected combos are set to index 0, whose Code "0" matches the fallback used for a
        /// null selection.
        /// </summary>
        public void Refresh(bool showLoadingMask)
        {
            if(this.ComboboxSeType.SelectedIndex==-1)
            {
                this.ComboboxSeType.SelectedIndex = 0;
            }
            if (this.ComboboxPosition.SelectedIndex == -1)
            {
                this.ComboboxPosition.SelectedIndex = 0;
            }
            // When the page index is not 1, only the index is reset and this method sends no
            // request; DataPager_PageChanged is the handler here that loads the page held in
            // PageIndex. On page 1 the list is loaded directly.
            if (_viewModel.PageIndex != 1)
            {
                _viewModel.PageIndex = 1;
            }
            else
            {
                RefreshList(1,showLoadingMask);
            }
        }

        /// <summary>
        /// Loads one page with the current filters. pageIndex is written back to the view model
        /// only after a successful response, so a failed load leaves paging and rows as they were.
        /// </summary>
        private void RefreshList(int pageIndex,bool showLoadingMask=true)
        {
            if (showLoadingMask)
            {
                // Stop then Start restarts the countdown, so the next quiet reload comes a full
                // five seconds after a user-driven load.
                _timer.Stop();
                _timer.Start();
                ThirdLevelMenuButtonDialog.SetLoadingMaskVisible(this, true);
            }
            // Read on the UI thread before the task starts, because the TextBox cannot be read
            // from the worker; the value is trimmed and stays null if Text is null.
            string keyword = this.TxtKeyword.Text?.Trim();
            Task.Factory.StartNew<BaseModel<KeywordRankingListModel>>(() =>
            {
                // Page size is Const.DefaultPageSize; a null engine or position selection is sent
                // as "0".
                return Service.GetKeywordRankingList(TaskId, pageIndex, Const.DefaultPageSize, _viewModel.SearchEngine?.Code??"0", _viewModel.SearchPosition?.Code??"0",keyword);
            }, CancellationToken.None, TaskCreationOptions.None, CustomTaskScheduler.Current)
           .ContinueWith((t) =>
           {
               // The continuation runs on the synchronization context captured when RefreshList is
               // called, so the handlers and timer calls it on the UI thread and it may touch
               // controls and Records.
               if (showLoadingMask)
               {
                   ThirdLevelMenuButtonDialog.SetLoadingMaskVisible(this, false);
               }
               // If the service call threw, reading Result rethrows it wrapped in an
               // AggregateException.
               BaseModel<KeywordRankingListModel> baseModel = t.Result;
               if (baseModel.IsSuccess)
               {
                   var data = baseModel.Data;
                   // The text is set only when Total is 0. It is the message shown below when this
                   // page has no rows; otherwise the panel keeps whatever text it had before.
                   if(data.Total==0)
                   {
                       this.TxtUnavailableText.Text = "暂无数据";
                   }
                   var seCountList = data.SeCountList;
                   // Each engine's count is taken from the entry whose SeType matches; an engine
                   // with no entry gets 0.
                   _viewModel.BaiduCount = seCountList.Find(p=>p.SeType==1)?.Count??0;
                   _viewModel.BaiduMobileCount = seCountList.Find(p => p.SeType == 2)?.Count ?? 0;
                   _viewModel._360Count = seCountList.Find(p => p.SeType == 3)?.Count ?? 0;
                   _viewModel.SogouCount = seCountList.Find(p => p.SeType == 5)?.Count ?? 0;
                   _viewModel.ShenmaCount = seCountList.Find(p => p.SeType == 8)?.Count ?? 0;
                   _viewModel.ToutiaoCount = seCountList.Find(p => p.SeType == 9)?.Count ?? 0;
                   _viewModel.UpdateTime = data.UpdateTime;
                   // Reset on each successful load and turned back on only in the partial-progress
                   // branch below.
                   _timerEnabled = false;
                   int progress = 0;
                   // Example: KeywordComplete 3 of KeywordTotal 8 gives (double)3 / 8 * 100 =
                   // 37.5, truncated to 37, and polling stays on. Complete of 8 or more gives 100.
                   // KeywordTotal 0, or a negative KeywordComplete, leaves progress at 0.
                   if (data.KeywordTotal > 0&& data.KeywordComplete>=0)
                   {
                       if(data.KeywordComplete>= data.KeywordTotal)
                       {
                           progress = 100;
                       }
                       else
                       {
                           progress = (int)((double)data.KeywordComplete / data.KeywordTotal * 100);
                           _timerEnabled = true;
                       }
                   }
                   _viewModel.Progress = progress;
                   _viewModel.PageIndex = pageIndex;
                   _viewModel.TotalCount = data.Total;
                   // Cleared before refilling, so Records holds only the page just loaded.
                   _viewModel.Records.Clear();
                   KeywordRankingListItemModel[] rows = data.Rows;
                   // An empty page shows the centre message with no button (row 1 only); any rows
                   // hide it.
                   if (rows.Length == 0)
                   {
                       SetUnavailableInfo(this.TxtUnavailableText.Text, "", 0);
                   }
                   else
                   {
                       ClearUnavailableInfo();
                   }
                   foreach (var row in rows)
                   {
                       BusinessHelper.GetSearchEngineDisplayInfo(row.SeType,
                           out string seIcon,
                          out int iconWidth,
                          out int iconHeight);
                       // HasSnapshot is true only when Snapshot starts with "http", and false when
                       // it is null; BtnSnapshot_Click applies the same check before opening it.
                       _viewModel.Records.Add(new RankingRecordInfo()
                       {
                           Index = row.Index,
                           Id = row.Id,
                           Keyword = row.Keyword,
                           Position = row.Position,
                           ViewSnapshotParameter = row.Snapshot,
                           SearchPageParameter=row.SearchUrl,
                           HasSnapshot = row.Snapshot?.StartsWith("http") ?? false,
                           SearchEngineIcon=seIcon,
                           SearchEngineIconHeight=iconHeight,
                           SearchEngineIconWidth=iconWidth,
                           CreateTime=row.CreateTime,
                           Address=row.Address
                       });
                   }
               }
               else
               {
                   // Errors are shown only for loads with the mask, that is, user-driven ones.
                   if (showLoadingMask)
                   {
                       ThirdLevelMenuButtonDialog.ShowErrorMessage(this, baseModel.Code, baseModel.Msg);
                   }
               }
           }, TaskScheduler.FromCurrentSynchronizationContext());
        }

        /// <summary>
        /// Reads the page number from _viewModel.PageIndex rather than from the event arguments,
        /// and reloads with the loading mask.
        /// </summary>
        private void DataPager_PageChanged(object sender, Xceed.Wpf.Toolkit.PageChangedEventArgs e)
        {
            RefreshList(_viewModel.PageIndex);
        }


        private void HyperlinkOperation_Click(object sender, RoutedEventArgs e)
        {
            
        }

        /// <summary>
        /// Error code stored by SetUnavailableInfo and reset by ClearUnavailableInfo; this class
        /// only ever stores 0.
        /// </summary>
        int _code = 0;//服务器返回的错误码

        /// <summary>
        /// 清除文字提示，这个提示会显示于面板的中间位置。
        /// </summary>
        private void ClearUnavailableInfo()
        {
            GridUnavailable.Visibility = System.Windows.Visibility.Hidden;
            _code = 0;
        }

        /// <summary>
        /// 设置文字提示，这个提示会显示于面板的中间位置。为了保证文字提示显示于中间，必须要将GridMain的RowDefinitions的高度设置为某个星号值。
        /// </summary>
        private void SetUnavailableInfo(string text, string buttonText,int code)
        {
            // With an empty buttonText the panel sits in row 1 alone; otherwise it spans rows 0
            // and 1. RefreshList always passes an empty buttonText and code 0.
            GridUnavailable.Visibility = System.Windows.Visibility.Visible;
            this.TxtUnavailableText.Text = text;
            _code = code;
            if (string.IsNullOrEmpty(buttonText))
            {
                Grid.SetRow(GridUnavailable, 1);
                Grid.SetRowSpan(GridUnavailable, 1);
            }
            else
            {
                Grid.SetRow(GridUnavailable, 0);
                Grid.SetRowSpan(GridUnavailable, 2);
            }

        }

        private void ComboboxSearchEngine_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Reloads only when the index differs from the cached one, so setting the same index
            // again starts no request.
            if (this.ComboboxSeType.SelectedIndex!= _searchEngineSelectedIndex)
            {
                _searchEngineSelectedIndex = this.ComboboxSeType.SelectedIndex;
                Refresh();
            }
        }

        #region 刷新
        private void BtnRefreshRanking_Click(object sender, RoutedEventArgs e)
        {

        }
        #endregion

        #region 导出
        private void BtnExport_Click(object sender, RoutedEventArgs e)
        {
            // TotalCount comes from the last successful load; when it is 0, no request is made.
            if(_viewModel.TotalCount==0)
            {
                ThirdLevelMenuButtonDialog.ShowMessage(this, "当前无记录！");
                return;
            }
            string keyword = this.TxtKeyword.Text?.Trim();
            ThirdLevelMenuButtonDialog.SetLoadingMaskVisible(this, true);
            Task.Factory.StartNew<BaseModel<KeywordRankingListModel>>(() =>
            {
                // Page 1 with a page size of int.MaxValue fetches every matching row in one call,
                // using the same engine, position and keyword filters as the list.
                return Service.GetKeywordRankingList(TaskId, 1, int.MaxValue,
                    _viewModel.SearchEngine?.Code??"0" , 
                    _viewModel.SearchPosition?.Code??"0",
                    keyword);
            }, CancellationToken.None, TaskCreationOptions.None, CustomTaskScheduler.Current)
            .ContinueWith((t) =>
            {
                ThirdLevelMenuButtonDialog.SetLoadingMaskVisible(this, false);
                BaseModel<KeywordRankingListModel> baseModel = t.Result;
                if (baseModel.IsSuccess)
                {
                    if (baseModel.IsSuccess)
                    {
                        var items = baseModel.Data.Rows;
                        
                        // Runs on the UI thread inside the continuation; if the dialog is
                        // cancelled, nothing is written.
                        SaveFileDialog sfd = new SaveFileDialog();
                        sfd.Filter = "Excel 文件(*.xls)|*.xls";
                        sfd.FileName = "排名统计.xls";
                        if (sfd.ShowDialog() == true)
                        {
                            try
                            {
                                // Five string columns, filled in order with index, keyword, engine
                                // description, position and snapshot.
                                DataTable table = new DataTable();
                                table.Columns.Add(new DataColumn("序号", typeof(string)));
                                table.Columns.Add(new DataColumn("关键词", typeof(string)));
                                table.Columns.Add(new DataColumn("搜索引擎", typeof(string)));
                                table.Columns.Add(new DataColumn("所在位置", typeof(string)));
                                table.Columns.Add(new DataColumn("快照", typeof(string)));

                                foreach (var row in items)
                                {
                                    DataRow dataRow = table.NewRow();
                                    dataRow[0] = row.Index;
                                    dataRow[1] = row.Keyword;
                                    dataRow[2] = row.SeTypeDesc;
                                    dataRow[3] = row.Position;
                                    dataRow[4] = row.Snapshot;
                                    table.Rows.Add(dataRow);
                                }
                                NPOIHelper.Export(table, "排名统计", sfd.FileName);
                            }
                            catch (Exception ex)
                            {
                                // Failures while building the table or writing the file are caught
                                // here and shown with the exception's message.
                                ThirdLevelMenuButtonDialog.ShowMessage(this, "排名统计导出失败！", ex.Message);
                            }
                        }
                    }
                    else
                    {
                        ThirdLevelMenuButtonDialog.ShowErrorMessage(this, baseModel.Code, baseModel.Msg);
                    }
                }
                else
                {
                    ThirdLevelMenuButtonDialog.ShowErrorMessage(this, baseModel.Code, baseModel.Msg);
                }
            }, TaskScheduler.FromCurrentSynchronizationContext());
        }
        #endregion

        #region 分享
        private void BtnShare_Click(object sender, RoutedEventArgs e)
        {

        }
        #endregion

        /// <summary>
        /// Both this and Enter in the keyword box call Refresh, so a new search always starts at
        /// page 1.
        /// </summary>
        private void BtnSearch_Click(object sender, RoutedEventArgs e)
        {
            Refresh();
        }

        private void ComboboxPosition_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

            if (this.ComboboxPosition.SelectedIndex != _positionSelectedIndex)
            {
                _positionSelectedIndex = this.ComboboxPosition.SelectedIndex;
                Refresh();
            }
        }

        private void TxtKeyword_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                Refresh();
            }
        }

        /// <summary>
        /// The clicked button's DataContext is the row's RankingRecordInfo; the snapshot URL is
        /// opened only when it is non-empty and starts with "http".
        /// </summary>
        private void BtnSnapshot_Click(object sender,RoutedEventArgs e)
        {
            var btn = sender as FrameworkElement;
            if (btn != null)
            {
                var rec = btn.DataContext as RankingRecordInfo;
                if (rec != null)
                {
                    var url = rec.ViewSnapshotParameter;
                    //此时的parameter是用于查看快照的url
                    if(!string.IsNullOrEmpty(url)&&url.StartsWith("http"))
                    {
                        Login.StartBrowser(url);
                    }
                }
            }

        }

        /// <summary>
        /// Same pattern for the search-results URL, with the same "http" check.
        /// </summary>
        private void BtnSearchUrl_Click(object sender, RoutedEventArgs e)
        {
            var btn = sender as FrameworkElement;
            if (btn != null)
            {
                var rec = btn.DataContext as RankingRecordInfo;
                if (rec != null)
                {
                    var url = rec.SearchPageParameter;
                    //此时的parameter是用于查看搜索结果页的url
                    if (!string.IsNullOrEmpty(url) && url.StartsWith("http"))
                    {
                        Login.StartBrowser(url);
                    }
                }
            }
        }

        /// <summary>
        /// Polling lasts only while the control is loaded; Grid_Unloaded stops it.
        /// </summary>
        private void Grid_Loaded(object sender, RoutedEventArgs e)
        {
            _timer.Start();
        }

        private void Grid_Unloaded(object sender, RoutedEventArgs e)
        {
            _timer.Stop();
        }
    }
}
