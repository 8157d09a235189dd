/*
 * Lets the user pick areas, provinces and cities from a fixed table through tri-state check boxes
 * grouped by area, with a province's cities shown in a popup on hover. A static constructor builds
 * the read-only table and a flat name list once. Each instance copies either that table or a
 * caller's earlier selection into a tree of selection nodes; every node points to its parent and
 * to the check box that shows it. Click handlers push a change down to the children and recompute
 * each parent as all-checked, all-unchecked or indeterminate. Every user action ends in
 * SyncResult, which rebuilds the result text, the count and SelectedRegions from the tree, because
 * the tree and not the check boxes holds the selection.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Text;

namespace LandaNix.Seo
{
    /// <summary>
    /// RegionSelector.xaml 的交互逻辑
    /// </summary>
    public partial class RegionSelector : Grid
    {
        /// <summary>
        /// Runs once, before first use, so the table and the flat Regions list are shared by every
        /// instance; instance code only reads them.
        /// </summary>
        static RegionSelector()
        {
            ProvinceList = new List<string>() { "河北", "山西", "辽宁", "吉林", "黑龙江", "江苏", "浙江", "安徽", "福建", "台湾", "江西", "山东", "河南", "湖北", "湖南", "广东", "海南", "四川", "贵州", "云南", "陕西", "甘肃", "青海" };
            ProvincialCapitalList = new List<string>() { "石家庄", "太原", "沈阳", "长春", "哈尔滨", "南京", "杭州", "合肥", "福州", "台北", "南昌", "济南", "郑州", "武汉", "长沙", "广州", "海口", "成都", "贵阳", "昆明", "西安", "兰州", "西宁" };

            // Template for every new selection tree: seven area groups, each holding its provinces
            // in display order. Every province with cities lists its own name as the first array
            // entry, and BtnSelectProvincialCapital_Click picks the entry after it. A province
            // with an empty array is selected as a single unit by SyncResult and is skipped by the
            // select buttons.
            _RegionInfos = new RegionInfo[]
            {
                new RegionInfo()
                {
                    Category = "华北地区",
                    Provinces = new ProvinceInfo[]
                    {
                        new ProvinceInfo() { Province = "北京", Cities = new string[] { } },
                        new ProvinceInfo() { Province = "天津", Cities = new string[]{}},
                        new ProvinceInfo(){ Province = "河北", Cities = new string[]{ "河北", "石家庄", "保定", "沧州", "承德", "邯郸", "衡水", "廊坊", "秦皇岛", "唐山", "邢台", "张家口" }},
                        new ProvinceInfo(){ Province = "山西", Cities = new string[]{ "山西", "太原", "长治", "大同", "晋城", "晋中", "临汾", "吕梁", "朔州", "忻州", "阳泉", "运城" }},
                        new ProvinceInfo(){ Province = "内蒙古", Cities = new string[]{ "内蒙古", "呼和浩特", "巴彦淖尔", "包头", "赤峰", "鄂尔多斯", "呼伦贝尔", "通辽", "乌海", "乌兰察布", "锡林郭勒盟", "兴安盟" }},
                    }
                },
                new RegionInfo
                {
                    Category = "东北地区",
                    Provinces = new ProvinceInfo[]
                    {
                        new ProvinceInfo(){ Province = "辽宁", Cities = new string[]{ "辽宁", "沈阳", "鞍山", "本溪", "朝阳", "大连", "丹东", "抚顺", "阜新", "葫芦岛", "锦州", "辽阳", "盘锦", "铁岭", "营口"}},
                        new ProvinceInfo(){ Province = "吉林", Cities = new string[]{ "吉林", "长春", "白城", "白山", "吉林", "辽源", "四平", "松原", "通化", "延边"}},
                        new ProvinceInfo(){ Province = "黑龙江", Cities = new string[]{ "黑龙江", "哈尔滨", "大庆", "大兴安岭", "鹤岗", "黑河", "鸡西", "佳木斯", "牡丹江", "齐齐哈尔", "七台河", "双鸭山", "绥化", "伊春"}},
                    }
                },
                new RegionInfo
                {
                    Category = "华东地区",
                    Provinces = new ProvinceInfo[]
                    {
                        new ProvinceInfo() { Province = "上海", Cities = new string[] { } },
                        new ProvinceInfo(){ Province = "江苏", Cities = new string[]{ "江苏", "南京", "常州", "淮安", "连云港", "南通", "宿迁", "苏州", "泰州", "无锡", "徐州", "盐城", "扬州", "镇江"}},
                        new ProvinceInfo(){ Province = "浙江", Cities = new string[]{ "浙江", "杭州", "湖州", "嘉兴", "金华", "丽水", "宁波", "衢州", "绍兴", "台州", "温州", "舟山"}},
                        new ProvinceInfo(){ Province = "安徽", Cities = new string[]{ "安徽", "合肥", "安庆", "蚌埠", "亳州", "巢湖", "池州", "滁州", "阜阳", "淮北", "淮南", "黄山", "六安", "马鞍山", "宿州", "铜陵", "芜湖", "宣城"}},
                        new ProvinceInfo(){ Province = "福建", Cities = new string[]{ "福建", "福州", "龙岩", "南平", "宁德", "莆田", "泉州", "三明", "厦门", "漳州"}},
                        new ProvinceInfo(){ Province = "江西", Cities = new string[]{ "江西", "南昌", "抚州", "赣州", "吉安", "景德镇", "九江", "萍乡", "上饶", "新余", "宜春", "鹰潭"}},
                        new ProvinceInfo(){ Province = "山东", Cities = new string[]{ "山东", "济南", "滨州", "德州", "东营", "菏泽", "济宁", "莱芜", "聊城", "临沂", "青岛", "日照", "泰安", "潍坊", "威海", "烟台", "枣庄", "淄博"}},
                    }
                },
                new RegionInfo
                {
                    Category = "华中地区",
                    Provinces = new ProvinceInfo[]
                    {
                        new ProvinceInfo(){ Province = "河南", Cities = new string[]{ "河南", "郑州", "安阳", "鹤壁", "济源", "焦作", "开封", "漯河", "洛阳", "南阳", "平顶山", "濮阳", "三门峡", "商丘", "新乡", "信阳", "许昌", "周口", "驻马店"}},
                        new ProvinceInfo(){ Province = "湖北", Cities = new string[]{ "湖北", "武汉", "鄂州", "恩施", "黄冈", "黄石", "荆门", "荆州", "潜江", "神农架", "十堰", "随州", "天门", "咸宁", "仙桃", "襄阳", "孝感", "宜昌"}},
                        new ProvinceInfo(){ Province = "湖南", Cities = new string[]{ "湖南", "长沙", "常德", "郴州", "衡阳", "怀化", "娄底", "邵阳", "湘潭", "湘西", "益阳", "永州", "岳阳", "张家界", "株洲"}},
                    }
                },
                new RegionInfo
                {
                    Category = "华南地区",
                    Provinces = new ProvinceInfo[]
                    {
                        new ProvinceInfo(){ Province = "广东", Cities = new string[]{ "广东", "广州", "潮州", "东莞", "佛山", "河源", "惠州", "江门", "揭阳", "茂名", "梅州", "清远", "汕头", "汕尾", "韶关", "深圳", "阳江", "云浮", "湛江", "肇庆", "中山", "珠海"}},
                        new ProvinceInfo(){ Province = "海南", Cities = new string[]{ "海南", "海口", "白沙黎族自治县", "保亭黎族苗族自治县", "昌江黎族自治县", "澄迈县", "儋州", "定安县", "东方", "乐东黎族自治县", "临高县", "陵水黎族自治县", "琼海", "琼中黎族苗族自治县", "三亚", "屯昌县", "万宁", "文昌", "五指山"}},
                        new ProvinceInfo(){ Province = "广西", Cities = new string[]{ "广西", "南宁", "百色", "北海", "崇左", "防城港", "贵港", "桂林", "河池", "贺州", "来宾", "柳州", "钦州", "梧州", "玉林"}},
                    }
                },
                new RegionInfo
                {
                    Category = "西南地区",
                    Provinces = new ProvinceInfo[]
                    {
                        new ProvinceInfo() { Province = "重庆", Cities = new string[] { } },
                        new ProvinceInfo(){ Province = "四川", Cities = new string[]{ "四川", "成都", "阿坝", "巴中", "达州", "德阳", "甘孜", "广安", "广元", "乐山", "凉山", "泸州", "眉山", "绵阳", "南充", "内江", "攀枝花", "遂宁", "雅安", "宜宾", "自贡", "资阳"}},
                        new ProvinceInfo(){ Province = "贵州", Cities = new string[]{ "贵州", "贵阳", "安顺", "毕节", "六盘水", "黔东南", "黔南", "黔西南", "铜仁", "遵义"}},
                        new ProvinceInfo(){ Province = "云南", Cities = new string[]{ "云南", "昆明", "保山", "楚雄", "大理", "德宏", "迪庆", "红河", "丽江", "临沧", "怒江", "普洱", "曲靖", "文山", "西双版纳", "玉溪", "昭通"}},
                        new ProvinceInfo(){ Province = "西藏", Cities = new string[]{ "西藏", "拉萨", "阿里", "昌都", "林芝", "那曲", "日喀则", "山南"}},
                    }
                },
                new RegionInfo
                {
                    Category = "西北地区",
                    Provinces = new ProvinceInfo[]
                    {
                        new ProvinceInfo(){ Province = "陕西", Cities = new string[]{ "陕西", "西安", "安康", "宝鸡", "汉中", "商洛", "铜川", "渭南", "咸阳", "延安", "榆林"}},
                        new ProvinceInfo(){ Province = "甘肃", Cities = new string[]{ "甘肃", "兰州", "定西", "甘南", "嘉峪关", "金昌", "酒泉", "临夏", "陇南", "平凉", "庆阳", "天水", "武威", "张掖"}},
                        new ProvinceInfo(){ Province = "青海", Cities = new string[]{ "青海", "西宁", "果洛", "海北", "海东", "海南", "海西", "黄南", "玉树"}},
                        new ProvinceInfo(){ Province = "宁夏", Cities = new string[]{ "宁夏", "银川", "固原", "石嘴山", "吴忠", "中卫"}},
                        new ProvinceInfo(){ Province = "新疆", Cities = new string[]{ "新疆", "乌鲁木齐", "阿克苏", "阿勒泰", "博尔塔拉", "昌吉", "哈密", "和田", "喀什", "克拉玛依", "克孜勒苏柯尔克孜", "石河子", "塔城", "图木舒克", "吐鲁番", "五家渠", "伊犁"}},
                    }
                },
            };

            // Flattens the table into the selectable names in table order. A city-less province
            // adds its own name; any other province adds all its array entries, including the
            // leading province name. Nothing is deduplicated, so a name listed in two places
            // appears twice.
            _Regions = new List<string>();
            foreach (var regionInfo in _RegionInfos)
            {
                foreach (var provinceInfo in regionInfo.Provinces)
                {
                    if (provinceInfo.Cities.Length == 0)
                    {
                        _Regions.Add(provinceInfo.Province);
                        continue;
                    }

                    foreach (var city in provinceInfo.Cities)
                    {
                        _Regions.Add(city);
                    }
                }
            }
        }

        private static List<string> ProvinceList;
        private static List<string> ProvincialCapitalList;

        private static RegionInfo[] _RegionInfos;
        private static List<string> _Regions;
        /// <summary>
        /// Returns the single shared instance, so a change made through it is seen by every
        /// RegionSelector.
        /// </summary>
        public static List<string> Regions { get { return _Regions; } }
        /// <summary>
        /// SyncResult clears and refills this list in place, so the list returned by
        /// SelectedRegions follows later changes rather than being a snapshot.
        /// </summary>
        private List<string> _selectedRegions = new List<string>();

        /// <summary>
        /// Owned by this instance and built in the constructor from new node objects, so edits
        /// never touch the nodes passed in; SelectedList returns this live tree, including the
        /// check box references stored in its nodes.
        /// </summary>
        private List<RegionSelectedInfo> _selectedList;
        public List<RegionSelectedInfo> SelectedList { get { return _selectedList; } }
        /// <summary>
        /// Returns the text SyncResult last wrote: the selected names joined by ", ".
        /// </summary>
        public string Results { get { return TxtResult.Text; } }
        public List<string> SelectedRegions { get { return _selectedRegions; } }

        /// <summary>
        /// Static template node holding an area name and its provinces; it carries no selection
        /// state.
        /// </summary>
        class RegionInfo
        {
            public string Category { get; set; }
            public ProvinceInfo[] Provinces { get; set; }
        }

        /// <summary>
        /// Template province; an empty Cities array marks a province that is selected as a whole
        /// instead of city by city.
        /// </summary>
        class ProvinceInfo
        {
            public string Province { get; set; }
            public string[] Cities { get; set; }
        }

        /// <summary>
        /// With a null list, every node starts unselected and is copied from the static table.
        /// Otherwise the caller's tree is copied node by node, keeping its names, order and
        /// IsSelected values (null meaning indeterminate), so the tree takes its shape from the
        /// argument, not from the table. Each copy gets its Region or Province parent link because
        /// the handlers walk upward through these links.
        /// </summary>
        public RegionSelector(List<RegionSelectedInfo> selectedList)
        {
            // Must come first: the builders below take the CheckBoxStyle entries from Resources
            // and add to RegionsWrapper, and SyncResult writes RunCount and TxtResult.
            InitializeComponent();

            _selectedList = new List<RegionSelectedInfo>();
            if (selectedList == null)
            {
                foreach (var regionInfo in _RegionInfos)
                {
                    var region = new RegionSelectedInfo() { Category = regionInfo.Category, Provinces = new List<ProvinceSelectedInfo>(), IsSelected = false };
                    _selectedList.Add(region);
                    foreach (var provinceInfo in regionInfo.Provinces)
                    {
                        var province = new ProvinceSelectedInfo() { Province = provinceInfo.Province, Cities = new List<CitySelectedInfo>(), IsSelected = false, Region = region };
                        region.Provinces.Add(province);
                        foreach (var city in provinceInfo.Cities)
                        {
                            province.Cities.Add(new CitySelectedInfo() { City = city, IsSelected = false, Province = province });
                        }
                    }
                }
            }
            else
            {
                foreach (var item in selectedList)
                {
                    var region = new RegionSelectedInfo() { Category = item.Category, Provinces = new List<ProvinceSelectedInfo>(), IsSelected = item.IsSelected };
                    _selectedList.Add(region);
                    foreach (var itemProvince in item.Provinces)
                    {
                        var province = new ProvinceSelectedInfo() { Province = itemProvince.Province, Cities = new List<CitySelectedInfo>(), IsSelected = itemProvince.IsSelected, Region = region };
                        region.Provinces.Add(province);
                        foreach (var itemCity in itemProvince.Cities)
                        {
                            province.Cities.Add(new CitySelectedInfo() { City = itemCity.City, IsSelected = itemCity.IsSelected, Province = province });
                        }
                    }
                }
            }

            // Check boxes are built from the tree first, then SyncResult fills the result, so a
            // preloaded selection shows at once.
            InitializeRegionCheckBoxes();
            SyncResult();

            Loaded += RegionSelector_Loaded;
        }

        private void RegionSelector_Loaded(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Builds one row per area: a two-column Grid with the area check box in the auto-width
        /// column and a WrapPanel of province boxes filling the rest. Each box's Tag points to its
        /// node and the node keeps the box, so handlers can go from a click to the model and from
        /// the model back to the box. Only area and province boxes are made here; city boxes are
        /// made on hover.
        /// </summary>
        private void InitializeRegionCheckBoxes()
        {
            foreach (var info in _selectedList)
            {
                Grid wrapper = new Grid() { Margin = new Thickness(0, 5, 0, 5) };
                wrapper.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Auto });
                wrapper.ColumnDefinitions.Add(new ColumnDefinition());

                CheckBox chkRegion = new CheckBox() { Content = info.Category + ":", Style = (Style)Resources["CheckBoxStyle1"], IsChecked = info.IsSelected, Tag = info };
                info.RegionCheckBox = chkRegion;
                chkRegion.Click += RegionCheckBox_Click;
                wrapper.Children.Add(chkRegion);

                WrapPanel provinceWrapper = new WrapPanel();
                Grid.SetColumn(provinceWrapper, 1);
                wrapper.Children.Add(provinceWrapper);

                foreach (var province in info.Provinces)
                {
                    CheckBox chkProvince = new CheckBox() { Content = province.Province, Style = (Style)Resources["CheckBoxStyle2"], IsChecked = province.IsSelected, Tag = province };
                    province.ProvinceCheckBox = chkProvince;
                    chkProvince.Click += ProvinceCheckBox_Click;
                    chkProvince.MouseEnter += ProvinceCheckBox_MouseEnter;
                    chkProvince.MouseLeave += ProvinceCheckBox_MouseLeave;
                    provinceWrapper.Children.Add(chkProvince);
                }
                RegionsWrapper.Children.Add(wrapper);
            }
        }

        /// <summary>
        /// Highlights the hovered province and rebuilds the city popup for it, discarding the boxes
        /// from the last province shown. Cities fill a grid three to a row: i / 3 is the row, i % 3
        /// the column, and a row is added at each multiple of three. For example, 12 cities give
        /// rows 0 to 3, and the 12th city (i = 11) lands in row 3, column 2. Each new box replaces
        /// the one stored in its city node, so CityCheckBox stays null for cities that have never
        /// been shown, and other handlers check it first.
        /// </summary>
        private void ProvinceCheckBox_MouseEnter(object sender, MouseEventArgs e)
        {
            var chk = (CheckBox)sender;
            chk.BorderBrush = new SolidColorBrush()
            {
                Color = (Color)ColorConverter.ConvertFromString("#c7c7c7")
            };

            var info = (ProvinceSelectedInfo)chk.Tag;
            CityWrapper.Children.Clear();
            CityWrapper.RowDefinitions.Clear();

            // A city-less province has nothing to list, so the popup is not opened for it.
            if (info.Cities.Count == 0)
            {
                return;
            }

            for (int i = 0; i < info.Cities.Count; i++)
            {
                var row = i / 3;
                if (i % 3 == 0)
                {
                    CityWrapper.RowDefinitions.Add(new RowDefinition());
                }

                var cityInfo = info.Cities[i];
                CheckBox chkCity = new CheckBox() { Content = cityInfo.City, IsChecked = cityInfo.IsSelected, Style = (Style)Resources["CheckBoxStyle3"], Tag = cityInfo };
                cityInfo.CityCheckBox = chkCity;
                chkCity.Click += CheckBoxCity_Click;

                Grid.SetRow(chkCity, row);
                Grid.SetColumn(chkCity, i % 3);
                CityWrapper.Children.Add(chkCity);
            }

            // Anchors the popup to the hovered province before opening it; CityWrapper_MouseLeave
            // later reads this anchor.
            PopupCity.PlacementTarget = chk;
            PopupCity.IsOpen = true;
        }

        /// <summary>
        /// Keeps the popup open while the pointer is over it, so the user can reach the city boxes;
        /// in that case the highlight is left for CityWrapper_MouseLeave to remove.
        /// </summary>
        private void ProvinceCheckBox_MouseLeave(object sender, MouseEventArgs e)
        {
            var chk = (CheckBox)sender;
            if (!PopupCity.IsMouseOver)
            {
                PopupCity.IsOpen = false;
                chk.BorderBrush = Brushes.Transparent;
            }
        }

        /// <summary>
        /// Clicking an indeterminate area always selects it fully, whatever state the box toggled
        /// to; otherwise the toggled value is used. That value is then written to every province
        /// and city node below and to each of their boxes that exists. No upward step is needed,
        /// because areas have no parent.
        /// </summary>
        private void RegionCheckBox_Click(object sender, RoutedEventArgs e)
        {
            var chk = (CheckBox)sender;
            var info = (RegionSelectedInfo)chk.Tag;
            if (!info.IsSelected.HasValue)
            {
                chk.IsChecked = true;
            }
            var isChecked = chk.IsChecked;
            info.IsSelected = isChecked;

            foreach (var provinceInfo in info.Provinces)
            {
                provinceInfo.IsSelected = isChecked;
                provinceInfo.ProvinceCheckBox.IsChecked = isChecked;
                foreach (var cityInfo in provinceInfo.Cities)
                {
                    cityInfo.IsSelected = isChecked;
                    if (cityInfo.CityCheckBox != null)
                    {
                        cityInfo.CityCheckBox.IsChecked = isChecked;
                    }
                }
            }

            SyncResult();
        }

        /// <summary>
        /// Pushes the new value down to this province's cities in the same way as an area click,
        /// then recomputes the area above. A city-less province has nothing to push down.
        /// </summary>
        private void ProvinceCheckBox_Click(object sender, RoutedEventArgs e)
        {
            var chk = (CheckBox)sender;
            var info = (ProvinceSelectedInfo)chk.Tag;
            if (!info.IsSelected.HasValue)
            {
                chk.IsChecked = true;
            }

            info.IsSelected = chk.IsChecked;

            foreach (var cityInfo in info.Cities)
            {
                cityInfo.IsSelected = chk.IsChecked;
                if (cityInfo.CityCheckBox != null)
                {
                    cityInfo.CityCheckBox.IsChecked = chk.IsChecked;
                }
            }

            // The area becomes true only if every province is true and false only if every one is
            // false; otherwise it is null. For example, two selected provinces and one unselected
            // give null. An indeterminate province already makes the result mixed, so the loop
            // stops there.
            var isSelectedAll = true;
            var isUnselectedAll = true;
            foreach (var province in info.Region.Provinces)
            {
                if (province.IsSelected == true)
                {
                    isUnselectedAll = false;
                }
                else if (province.IsSelected == false)
                {
                    isSelectedAll = false;
                }
                else
                {
                    isSelectedAll = false;
                    isUnselectedAll = false;
                    break;
                }
            }

            bool? regionIsSelected = null;
            if (isSelectedAll)
            {
                regionIsSelected = true;
            }
            else if (isUnselectedAll)
            {
                regionIsSelected = false;
            }
            else
            {
                regionIsSelected = null;
            }

            var region = info.Region;
            region.IsSelected = regionIsSelected;
            region.RegionCheckBox.IsChecked = regionIsSelected;

            SyncResult();
        }

        /// <summary>
        /// Writes the clicked value into the city node, recomputes both parents and rebuilds the
        /// result at once.
        /// </summary>
        private void CheckBoxCity_Click(object sender, RoutedEventArgs e)
        {
            var chk = (CheckBox)sender;
            var info = (CitySelectedInfo)chk.Tag;

            SetCityIsSelected(info, chk.IsChecked, true);
        }

        /// <summary>
        /// Updates one city, then recomputes its province from all the cities and after that the
        /// area from all the provinces. The province must be set first because the area loop reads
        /// its new value. Pass syncResult false when changing many cities in a row and call
        /// SyncResult once afterwards, as the select buttons do.
        /// </summary>
        private void SetCityIsSelected(CitySelectedInfo info, bool? isChecked, bool syncResult)
        {
            info.IsSelected = isChecked;

            var isSelectedAll = true;
            var isUnselectedAll = true;
            // All true gives a true province, all false gives false, and any mix gives null; a
            // city whose state is null clears neither flag, so it does not by itself make the
            // province mixed.
            foreach (var cityInfo in info.Province.Cities)
            {
                if (cityInfo.IsSelected == true)
                {
                    isUnselectedAll = false;
                }
                else if (cityInfo.IsSelected == false)
                {
                    isSelectedAll = false;
                }
            }

            bool? provinceIsSelected = null;
            if (isSelectedAll)
            {
                provinceIsSelected = true;
            }
            else if (isUnselectedAll)
            {
                provinceIsSelected = false;
            }
            else
            {
                provinceIsSelected = null;
            }
            var province = info.Province;
            province.IsSelected = provinceIsSelected;
            province.ProvinceCheckBox.IsChecked = provinceIsSelected;

            // provinceIsSelected is reused from here on to hold the area's new state.
            isSelectedAll = true;
            isUnselectedAll = true;
            foreach (var provinceInfo in province.Region.Provinces)
            {
                if (provinceInfo.IsSelected == true)
                {
                    isUnselectedAll = false;
                }
                else if (provinceInfo.IsSelected == false)
                {
                    isSelectedAll = false;
                }
                else
                {
                    isSelectedAll = false;
                    isUnselectedAll = false;
                    break;
                }
            }

            if (isSelectedAll)
            {
                provinceIsSelected = true;
            }
            else if (isUnselectedAll)
            {
                provinceIsSelected = false;
            }
            else
            {
                provinceIsSelected = null;
            }

            var region = province.Region;
            region.IsSelected = provinceIsSelected;
            region.RegionCheckBox.IsChecked = provinceIsSelected;

            if (syncResult)
            {
                SyncResult();
            }

        }

        /// <summary>
        /// Both buttons pass this control to ThirdLevelMenuButtonDialog.Close and differ only in
        /// the bool; the selection stays readable through SelectedList, SelectedRegions and
        /// Results.
        /// </summary>
        private void BtnOk_Click(object sender, RoutedEventArgs e)
        {
            ThirdLevelMenuButtonDialog.Close(this, true);
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            ThirdLevelMenuButtonDialog.Close(this, false);
        }


        private void CopyCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
        }

        /// <summary>
        /// Rebuilds the output from the tree alone, in tree order. A city-less province counts once
        /// if it is selected. A province with cities adds each selected city instead, and its own
        /// state is ignored. Each name is followed by ", " and the last separator is cut off, so A
        /// and B give "A, B"; with nothing selected the text is empty and the count is 0.
        /// </summary>
        private void SyncResult()
        {
            var count = 0;
            StringBuilder sb = new StringBuilder();
            _selectedRegions.Clear();
            foreach (var regionInfo in _selectedList)
            {
                foreach (var province in regionInfo.Provinces)
                {
                    if (province.IsSelected == true && province.Cities.Count == 0)
                    {
                        sb.Append(province.Province).Append(", ");
                        count++;

                        _selectedRegions.Add(province.Province);
                    }

                    foreach (var city in province.Cities)
                    {
                        if (city.IsSelected == true)
                        {
                            sb.Append(city.City).Append(", ");
                            count++;

                            _selectedRegions.Add(city.City);
                        }
                    }
                }
            }

            // Guards the two-character trim, which would throw on an empty builder.
            if(sb.Length > 0)
            {
                sb.Remove(sb.Length - 2, 2);
            }
            RunCount.Text = string.Format("{0}", count);
            TxtResult.Text = sb.ToString();
        }

        /// <summary>
        /// Sets every node and every existing box to false at all three levels directly, with no
        /// parent recompute, since all-false is already consistent.
        /// </summary>
        private void BtnClear_Click(object sender, RoutedEventArgs e)
        {
            foreach (var regionInfo in _selectedList)
            {
                regionInfo.IsSelected = false;
                regionInfo.RegionCheckBox.IsChecked = false;
                foreach (var provinceInfo in regionInfo.Provinces)
                {
                    provinceInfo.IsSelected = false;
                    provinceInfo.ProvinceCheckBox.IsChecked = false;
                    foreach (var cityInfo in provinceInfo.Cities)
                    {
                        cityInfo.IsSelected = false;
                        if (cityInfo.CityCheckBox != null)
                        {
                            cityInfo.CityCheckBox.IsChecked = false;
                        }
                    }
                }
            }

            SyncResult();
        }

        private void CityWrapper_MouseEnter(object sender, MouseEventArgs e)
        {

        }

        /// <summary>
        /// Expects the popup as sender. It removes the province highlight and closes the popup
        /// unless the pointer has gone back onto the province box the popup is anchored to, which
        /// keeps it open. If the sender is not a Popup, the popup just closes.
        /// </summary>
        private void CityWrapper_MouseLeave(object sender, MouseEventArgs e)
        {
            var keepOpen = false;

            var popup = sender as Popup;
            if (popup != null)
            {
                var checkBox = popup.PlacementTarget as CheckBox;
                if (checkBox != null)
                {
                    checkBox.BorderBrush = Brushes.Transparent;
                    if (checkBox.IsMouseOver)
                    {
                        keepOpen = true;
                    }
                }
            }

            PopupCity.IsOpen = keepOpen;
        }

        /// <summary>
        /// Adds to the current selection rather than replacing it. For each province with cities,
        /// it selects the first city entry (in the static table, the province's own name).
        /// SetCityIsSelected recomputes the province and the area without rebuilding the result
        /// each time. City-less provinces are skipped and keep their state.
        /// </summary>
        private void BtnSelectProvince_Click(object sender, RoutedEventArgs e)
        {
            foreach (var regionInfo in _selectedList)
            {
                foreach (var provinceInfo in regionInfo.Provinces)
                {
                    if (provinceInfo.Cities.Count <= 0)
                    {
                        continue;
                    }

                    // Updates the city's box only if one has been created; SetCityIsSelected then
                    // sets the node again and updates the parents and their boxes.
                    var cityInfo = provinceInfo.Cities[0];
                    cityInfo.IsSelected = true;
                    if (cityInfo.CityCheckBox != null)
                    {
                        cityInfo.CityCheckBox.IsChecked = true;
                    }
                    SetCityIsSelected(cityInfo, true, false);
                }
            }

            SyncResult();
        }

        /// <summary>
        /// Works like BtnSelectProvince_Click but picks the second entry, Cities[1], so any
        /// province with fewer than two entries, including every city-less one, is skipped.
        /// </summary>
        private void BtnSelectProvincialCapital_Click(object sender, RoutedEventArgs e)
        {
            foreach (var regionInfo in _selectedList)
            {
                foreach (var provinceInfo in regionInfo.Provinces)
                {
                    if (provinceInfo.Cities.Count <= 1)
                    {
                        continue;
                    }

                    var cityInfo = provinceInfo.Cities[1];
                    cityInfo.IsSelected = true;
                    if (cityInfo.CityCheckBox != null)
                    {
                        cityInfo.CityCheckBox.IsChecked = true;
                    }
                    SetCityIsSelected(cityInfo, true, false);
                }
            }

            SyncResult();
        }
    }
}
