/*
 * Builds keyword combinations from four input boxes: base keywords, areas, prefixes and suffixes.
 * Each box's text is turned into a list. Every checked pattern box then joins those lists in
 * nested loops into one result list. The result is de-duplicated without regard to case and
 * written to the result box with a count, which copy and export later read back. The fill buttons
 * and the region dialog merge extra terms into the input boxes through ConcatResult. The
 * select-all box and the pattern boxes are kept in step in both directions.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using LandaNix.Seo;

namespace LandaNix.Keywords {
/// <summary>
/// KeywordGenerator.xaml 的交互逻辑
/// </summary>
public partial class KeywordGenerator : ScrollViewer {
	/// <summary>
	/// Pattern check boxes collected once in the constructor; the select-all handlers read and set
	/// them.
	/// </summary>
	List<CheckBox> _selectorList;
	/// <summary>
	/// Regions confirmed in the region dialog last time, handed back to it on the next open; null
	/// until the first confirmed selection.
	/// </summary>
	List<RegionSelectedInfo> _selectedRegions;

	public KeywordGenerator() {
		InitializeComponent();

		this.Loaded += (sender, e) => {
			TxtArea.Focus();
		};

		// Only direct CheckBox children of the two panels are gathered, so a box nested deeper in
		// a panel is ignored by select-all.
		_selectorList = SelectWrapper1.Children.OfType<CheckBox>()
			.Concat(SelectWrapper2.Children.OfType<CheckBox>()).ToList();

		foreach (var selector in _selectorList) {
			selector.Click += Selector_Click;
		}
	}

	void Selector_Click(object sender, RoutedEventArgs e) {
		var isChecked = true;

		// Select-all ends up checked only when every pattern box is checked; an unchecked or
		// indeterminate (null) box clears it.
		if (_selectorList.Any(p => p.IsChecked != true)) {
			isChecked = false;
		}

		CheckBoxSelectAll.IsChecked = isChecked;
	}

	public void Closing(CancelEventArgs e) {

	}

	/// <summary>
	/// Each checked pattern adds the cross product of its parts in loop order. For example, 2
	/// prefixes, 3 keywords and 2 suffixes give 12 prefix+keyword+suffix entries. A pattern with
	/// any empty part adds nothing.
	/// </summary>
	void BtnStart_Click(object sender, RoutedEventArgs e) {
		//集：基础：
		var keywordList = BusinessHelper.GetKeywordList(TxtKeyword.Text);
		//集：区域：
		var areaList = BusinessHelper.GetKeywordList(TxtArea.Text);
		//集：前辍：
		var prefixList = BusinessHelper.GetKeywordList(TxtPrefix.Text);
		//集：后缀：
		var suffixList = BusinessHelper.GetKeywordList(TxtSuffix.Text);

		var resultList = new List<string>();

		//基础
		if (CheckBoxKeyword.IsChecked == true) {
			foreach (var mainKeyword in keywordList)
				resultList.Add(mainKeyword);
		}

		//前辍+基础
		if (CheckBoxPrefixKeyword.IsChecked == true) {
			foreach (var prefixItem in prefixList) {
				foreach (var mainKeyword in keywordList) {
					resultList.Add(prefixItem + mainKeyword);
				}
			}
		}

		//前辍+基础+后缀
		if (CheckBoxPrefixKeywordSuffix.IsChecked == true) {
			foreach (var prefixItem in prefixList) {
				foreach (var mainKeyword in keywordList) {
					foreach (var suffixItem in suffixList) {
						resultList.Add(prefixItem + mainKeyword + suffixItem);
					}
				}
			}
		}

		//区域+前辍+基础
		if (CheckBoxAreaPrefixKeyword.IsChecked == true) {
			foreach (var areaItem in areaList) {
				foreach (var prefixItem in prefixList) {
					foreach (var mainKeyword in keywordList) {
						resultList.Add(areaItem + prefixItem + mainKeyword);
					}
				}
			}
		}

		//区域+基础
		if (CheckBoxAreaKeyword.IsChecked == true) {
			foreach (var areaItem in areaList) {
				foreach (var mainKeyword in keywordList) {
					resultList.Add(areaItem + mainKeyword);
				}
			}
		}

		//基础+后缀
		if (CheckBoxKeywordSuffix.IsChecked == true) {
			foreach (var mainKeyword in keywordList) {
				foreach (var suffixItem in suffixList) {
					resultList.Add(mainKeyword + suffixItem);
				}
			}
		}

		//区域+基础+后缀
		if (CheckBoxAreaKeywordSuffix.IsChecked == true) {
			foreach (var areaItem in areaList) {
				foreach (var mainKeyword in keywordList) {
					foreach (var suffixItem in suffixList) {
						resultList.Add(areaItem + mainKeyword + suffixItem);
					}
				}
			}
		}

		//区域+前辍+基础+后缀
		if (CheckBoxAreaPrefixKeywordSuffix.IsChecked == true) {
			foreach (var areaItem in areaList) {
				foreach (var prefixItem in prefixList) {
					foreach (var mainKeyword in keywordList) {
						foreach (var suffixItem in suffixList) {
							resultList.Add(areaItem + prefixItem + mainKeyword + suffixItem);
						}
					}
				}
			}
		}

		// Duplicates from overlapping patterns are removed ignoring case, keeping the first
		// occurrence, so the output order follows the pattern blocks above.
		resultList = resultList.Distinct(StringComparer.OrdinalIgnoreCase).ToList();

		SyncResult(resultList);
	}

	void BtnCopy_Click(object sender, RoutedEventArgs e) {
		// An empty string stands in for null text before it is placed on the clipboard.
		Clipboard.SetText(TxtResult.Text ?? "");
		ThirdLevelMenuButtonDialog.ShowMessage(this, "已复制", true);
	}

	void BtnExport_Click(object sender, RoutedEventArgs e) {
		// The default file name carries a timestamp down to hundredths of a second, so repeated
		// exports suggest different names.
		var dialog = new SaveFileDialog {
			Filter = "文本文件(*.txt)|*.txt",
			FileName = "关键词" + DateTime.Now.ToString("yyyyMMddHHmmssff") + ".txt"
		};

		if (dialog.ShowDialog() == true) {
			try {
				// Write errors are caught and shown as a message instead of propagating out of the
				// click handler.
				System.IO.File.WriteAllText(dialog.FileName, TxtResult.Text);
			} catch (Exception) {
				ThirdLevelMenuButtonDialog.ShowMessage(this, "关键词导出失败！", false);
			}
		}
	}

	void BtnClear_Click(object sender, RoutedEventArgs e) {
		SyncResult(null);
	}

	/// <summary>
	/// Passing null clears the result box and sets the count to 0; otherwise one entry per line.
	/// </summary>
	void SyncResult(List<string> list) {
		string result = "";
		int count = 0;

		if (list != null) {
			result = string.Join(Environment.NewLine, list);
			count = list.Count;
		}

		TxtResult.Text = result;
		TxtCount.Text = count.ToString();
	}

	void ConcatResult(Xceed.Wpf.Toolkit.WatermarkTextBox dest, List<string> resultList) {
		// Existing text is split on newlines and on full-width and ASCII commas, then trimmed with
		// blanks dropped. New items are appended and duplicates removed ignoring case, keeping
		// earlier entries in place. Example: "A,b" merged with B and c gives A, b, c.
		var allStringList = (dest.Text ?? "").Split(
			new string[] { Environment.NewLine, "\r", "\n", "，", "," },
			StringSplitOptions.RemoveEmptyEntries)
			.Where(p => !string.IsNullOrWhiteSpace(p))
			.Select(p => p.Trim())
			.Concat(resultList)
			.Distinct(StringComparer.OrdinalIgnoreCase).ToList();

		dest.Text = string.Join(Environment.NewLine, allStringList);

		if (!string.IsNullOrEmpty(dest.Text)) {
			// Moves the selection to the end of the merged text.
			dest.Select(dest.Text.Length, 1);
		}
	}

	/// <summary>
	/// Setting IsChecked from code does not raise Click, so Selector_Click is not re-entered for
	/// each box.
	/// </summary>
	void CheckBoxSelectAll_Click(object sender, RoutedEventArgs e) {
		var isChecked = CheckBoxSelectAll.IsChecked == true;

		foreach (var selector in _selectorList) {
			selector.IsChecked = isChecked;
		}
	}

	void BtnSelectArea_Click(object sender, RoutedEventArgs e) {
		var selector = new RegionSelector(_selectedRegions);

		// Opens the region picker at a fixed 1050×650 size; only a true result applies the
		// selection.
		var result = ThirdLevelMenuButtonDialog.ShowDialog("", selector, new Thickness(20, 20, 20, 10), true,
			SizeToContent.Manual, 1050, 650, null);

		if (result == true) {
			// SelectedList is kept for the next open, while the SelectedRegions strings are merged
			// into the area box only when there is at least one.
			_selectedRegions = selector.SelectedList;

			var selectedList = selector.SelectedRegions;

			if (selectedList.Count > 0) {
				ConcatResult(TxtArea, selectedList);
			}
		}
	}

	/// <summary>
	/// A built-in list merged into the area box; existing entries stay and repeats are dropped by
	/// ConcatResult.
	/// </summary>
	void BtnFillArea_Click(object sender, RoutedEventArgs e) {
		var normalCityList = BusinessHelper.GetKeywordList(@"北京
天津
沈阳
大连
哈尔滨
济南
青岛
南京
上海
杭州
武汉
广州
深圳
重庆
成都
西安
石家庄
长春
呼和浩特
太原
郑州
合肥
无锡
苏州
宁波
福州
厦门
南昌
长沙
汕头
珠海
海口
三亚
南宁
贵阳
昆明
拉萨
兰州
西宁
银川
乌鲁木齐
唐山
秦皇岛
淄博
烟台
威海
徐州
连云港
南通
镇江
常州
嘉兴
金华
绍兴
台州
温州
泉州
东莞
惠州
佛山
中山
江门
湛江
北海
桂林
邯郸
鞍山
抚顺
吉林市
齐齐哈尔
大庆
包头
大同
洛阳
潍坊
芜湖
扬州
湖州
舟山
漳州
株洲
潮州
柳州");

		ConcatResult(TxtArea, normalCityList);
	}

	/// <summary>
	/// Built-in prefix list, merged the same way into the prefix box.
	/// </summary>
	void BtnFillPrefix_Click(object sender, RoutedEventArgs e) {
		var normalPrefixList = BusinessHelper.GetKeywordList(@"专业的
正规的
靠谱的
放心的
知名的
老牌的
有实力的
大型的
规模大的
口碑好的
好口碑的
性价比高的
平价的
服务好的
服务专业的
有名气的
名气大的
实惠的
质量好的
价格低的
很好的
优质的
优良的
优惠的
省心的
齐全的
技术好的
应用多的
效果好的
稳定的
耐用的
好用的");

		ConcatResult(TxtPrefix, normalPrefixList);
	}

	/// <summary>
	/// Built-in suffix list, merged into the suffix box.
	/// </summary>
	void BtnFillSuffix_Click(object sender, RoutedEventArgs e) {
		var normalSuffixList = BusinessHelper.GetKeywordList(@"厂家
价格
批发
电话
公司
代理
报价
定制
品牌");

		ConcatResult(TxtSuffix, normalSuffixList);
	}
}
}
