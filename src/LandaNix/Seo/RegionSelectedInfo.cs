/*
 * A three-level selection tree of regions, provinces and cities. Each node holds its child list
 * going down, a back-reference to its parent going up, and the CheckBox that shows it, so a change
 * at any level can reach the levels above and below it. IsSelected is a nullable bool, matching
 * the type of CheckBox.IsChecked.
 */
using System.Collections.Generic;
using System.Windows.Controls;

namespace LandaNix.Seo
{
    public class RegionSelectedInfo
    {
        public string Category { get; set; }
        /// <summary>
        /// A null value can express the indeterminate state of a partly selected region.
        /// </summary>
        public bool? IsSelected { get; set; }
        public List<ProvinceSelectedInfo> Provinces { get; set; }
        public CheckBox RegionCheckBox { get; set; }
    }

    public class ProvinceSelectedInfo
    {
        public string Province { get; set; }
        public bool? IsSelected { get; set; }
        public List<CitySelectedInfo> Cities { get; set; }
        /// <summary>
        /// The back-reference lets a province reach its region without searching the tree.
        /// </summary>
        public RegionSelectedInfo Region { get; set; }
        public CheckBox ProvinceCheckBox { get; set; }
    }

    public class CitySelectedInfo
    {
        public string City { get; set; }
        public bool? IsSelected { get; set; }
        /// <summary>
        /// The city points back to its province, completing the upward chain to the region.
        /// </summary>
        public ProvinceSelectedInfo Province { get; set; }
        public CheckBox CityCheckBox { get; set; }
    }

}
