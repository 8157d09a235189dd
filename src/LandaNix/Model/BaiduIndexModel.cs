/*
 * Data shapes for a Baidu index lookup: the keyword query, the paged result with per-keyword
 * figures, and a pair of word-list strings.
 */
using System;
using System.Collections.Generic;

namespace LandaNix.Model
{
    public class BaiduIndexSearchResultModel
    {
        public int Total { get; set; }
        public BaiduIndexSearchResultRecord[] Rows { get; set; }
    }

    public class BaiduIndexSearchResultRecord
    {
        public int Index { get; set; }
        public int Id { get; set; }
        public string Keyword { get; set; }
        /// <summary>
        /// All three figures are nullable, so a record can lack any of them independently.
        /// </summary>
        public int? PcAndMobileIndex { get; set; }
        public int? PcIndex { get; set; }
        public int? MobileIndex { get; set; }
    }

    public class BaiduIndexQueryModel
    {
        public List<string> KeywordList { get; set; }
    }

    public class FilterWordModel
    {
        /// <summary>
        /// Both lists are carried as single strings, not collections.
        /// </summary>
        public string FilterList { get; set; }

        public string ValidList { get; set; }
    }
}
