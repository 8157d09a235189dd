/*
 * Data behind the ranking list: RankingRecordInfo is one display row, filled field by field from a
 * service row in RankingList.RefreshList. RankingListViewModel, which RankingList uses as its
 * DataContext, holds the filter selections, per-engine counts, progress, paging state and the
 * Records collection. Each of its setters stores the value and raises OnPropertyChanged with the
 * property's name, even when the value did not change, so every assignment from the code-behind
 * reaches bound controls.
 */
using Newtonsoft.Json;
using LandaNix.Model;
using LandaNix.Seo;
using System;
using System.Collections.ObjectModel;
using System.Windows;

namespace LandaNix.Seo
{
    /// <summary>
    /// One list row. Icon path and size come from BusinessHelper.GetSearchEngineDisplayInfo for the
    /// row's SeType, and HasSnapshot is true only when ViewSnapshotParameter starts with "http".
    /// </summary>
    public class RankingRecordInfo
    {
        public int Id { get; set; }
        public int Index { get; set; }
        public string Keyword { get; set; }

        public string SearchEngineIcon { get; set; }
        public int SearchEngineIconWidth { get; set; }
        public int SearchEngineIconHeight { get; set; }

        public string Position { get; set; }

        /// <summary>
        /// URL that BtnSearchUrl_Click opens, and only when it starts with "http".
        /// </summary>
        public string SearchPageParameter { get; set; }
        public bool HasSnapshot { get; set; }
        /// <summary>
        /// URL that BtnSnapshot_Click opens under the same "http" check.
        /// </summary>
        public string ViewSnapshotParameter { get; set; }
        public string CreateTime { get; set; }
        public string Address { get; set; }
    }

    internal class RankingListViewModel : ViewModelBase
    {
        /// <summary>
        /// Selected filter entries; when either is null, RankingList sends Code "0" in its place.
        /// </summary>
        private CodeNamePair _searchEngine;

        private CodeNamePair _searchPosition;

        private int _baiduCount;

        private int _baiduMobileCount;

        /// <summary>
        /// Backs the _360Count property, whose name starts with an underscore because a C#
        /// identifier cannot begin with a digit.
        /// </summary>
        private int __360Count;

        private int _sogouCount;

        private int _shenmaCount;
        private int _toutiaoCount;
        /// <summary>
        /// Percentage from 0 to 100, as computed in RankingList.RefreshList.
        /// </summary>
        private int _progress;

        /// <summary>
        /// Copied as a string from the server response and shown as received.
        /// </summary>
        private string _updateTime;

        /// <summary>
        /// A single instance for the view model's lifetime. Records has only a getter, so bindings
        /// keep this collection while RefreshList clears and refills it, and each Add raises a
        /// collection change.
        /// </summary>
        private ObservableCollection<RankingRecordInfo> _records = new ObservableCollection<RankingRecordInfo>();

        /// <summary>
        /// Starts at 1, so the first RankingList.Refresh finds page 1 and loads directly instead of
        /// only resetting the index.
        /// </summary>
        private int _pageIndex = 1;

        /// <summary>
        /// Initialised from Const.DefaultPageSize; RankingList passes that constant to the service
        /// itself rather than reading PageSize.
        /// </summary>
        private int _pageSize = Const.DefaultPageSize;

        /// <summary>
        /// Total matching records from the last successful load; 0 makes export show a message
        /// instead of fetching.
        /// </summary>
        private int _totalCount;

        /// <summary>
        /// Starts as Visibility.Visible, the enum's zero value.
        /// </summary>
        private Visibility _dataPagerVisibility;

        public CodeNamePair SearchEngine
        {
            get
            {
                return _searchEngine;
            }
            set
            {
                _searchEngine = value;
                OnPropertyChanged("SearchEngine");
            }
        }
        public CodeNamePair SearchPosition
        {
            get
            {
                return _searchPosition;
            }
            set
            {
                _searchPosition = value;
                OnPropertyChanged("SearchPosition");
            }
        }

        public int BaiduCount
        {
            get
            {
                return _baiduCount;
            }
            set
            {
                _baiduCount = value;
                OnPropertyChanged("BaiduCount");
            }
        }

        public int BaiduMobileCount
        {
            get
            {
                return _baiduMobileCount;
            }
            set
            {
                _baiduMobileCount = value;
                OnPropertyChanged("BaiduMobileCount");
            }
        }

        public int _360Count
        {
            get
            {
                return __360Count;
            }
            set
            {
                __360Count = value;
                // The notified name must match the property name exactly, leading underscore
                // included, for bindings to refresh.
                OnPropertyChanged("_360Count");
            }
        }

        public int SogouCount
        {
            get
            {
                return _sogouCount;
            }
            set
            {
                _sogouCount = value;
                OnPropertyChanged("SogouCount");
            }
        }

        public int ShenmaCount
        {
            get
            {
                return _shenmaCount;
            }
            set
            {
                _shenmaCount = value;
                OnPropertyChanged("ShenmaCount");
            }
        }

        public int ToutiaoCount
        {
            get
            {
                return _toutiaoCount;
            }
            set
            {
                _toutiaoCount = value;
                OnPropertyChanged("ToutiaoCount");
            }
        }

        public int Progress
        {
            get
            {
                return _progress;
            }
            set
            {
                _progress = value;
                OnPropertyChanged("Progress");
            }
        }

        public string UpdateTime
        {
            get
            {
                return _updateTime;
            }
            set
            {
                _updateTime = value;
                OnPropertyChanged("UpdateTime");
            }
        }
        public ObservableCollection<RankingRecordInfo> Records
        {
            get
            {
                return this._records;
            }
        }

        public int PageIndex
        {
            get
            {
                return this._pageIndex;
            }
            set
            {
                // Raises a notification even when the value is unchanged; RankingList.Refresh
                // assigns only when the index is not already 1.
                this._pageIndex = value;
                OnPropertyChanged("PageIndex");
            }
        }

        public int PageSize
        {
            get
            {
                return this._pageSize;
            }
            set
            {
                this._pageSize = value;
                OnPropertyChanged("PageSize");
            }
        }

        public int TotalCount
        {
            get
            {
                return _totalCount;
            }
            set
            {
                _totalCount = value;
                OnPropertyChanged("TotalCount");
            }
        }

        public Visibility DataPagerVisibility
        {
            get
            {
                return _dataPagerVisibility;
            }
            set
            {
                _dataPagerVisibility = value;
                OnPropertyChanged("DataPagerVisibility");
            }
        }
    }
}
