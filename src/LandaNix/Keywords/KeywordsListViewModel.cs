/*
 * ListRecordInfo is a plain record of one keyword's index, search-volume and price figures, with
 * no change notification. KeywordsListViewModel holds a collection of these records plus paging
 * state. Each paging setter raises OnPropertyChanged with its property name, even when the value
 * is unchanged.
 */
using System;
using System.Collections.ObjectModel;

namespace LandaNix.Keywords {
public class ListRecordInfo {
	public ListRecordInfo() {
	}

	public int Index { get; set; }
	public int Id { get; set; }
	public string Keyword { get; set; }
	public int BaiduIndex { get; set; }
	public string BaiduIndexDisplay { get; set; }
	public int MobileSearchMonthly { get; set; }
	public int PcSearchMonthly { get; set; }
	public int ShowEstimateMonthly { get; set; }
	public int ClickEstimateMonthly { get; set; }
	public decimal MobilePrice { get; set; }
	public decimal PcPrice { get; set; }
}

class KeywordsListViewModel : ViewModelBase {
	/// <summary>
	/// Created once with no setter, so callers change its contents rather than replace it; the
	/// collection reports adds and removes itself.
	/// </summary>
	ObservableCollection<ListRecordInfo> _records = new ObservableCollection<ListRecordInfo>();
	/// <summary>
	/// The page index starts at 1, and the page size starts at Const.DefaultPageSize.
	/// </summary>
	int _pageIndex = 1;
	int _pageSize = Const.DefaultPageSize;
	int _totalCount;

	public ObservableCollection<ListRecordInfo> Records {
		get { return _records; }
	}

	public int PageIndex {
		get { return _pageIndex; }
		set {
			this._pageIndex = value;
			this.OnPropertyChanged("PageIndex");
		}
	}

	public int PageSize {
		get { return _pageSize; }
		set {
			this._pageSize = value;
			this.OnPropertyChanged("PageSize");
		}
	}

	public int TotalCount {
		get { return this._totalCount; }
		set {
			this._totalCount = value;
			this.OnPropertyChanged("TotalCount");
		}
	}
}
}
