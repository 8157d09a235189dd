/*
 * Data shapes for checking Baidu records of URLs: the URL list sent, the paged result rows and the
 * save outcome counts.
 */
using System;
using System.Collections.Generic;

namespace LandaNix.Model
{
    public class BaiduRecordSearchResultModel
    {
        public int Total { get; set; }
        public BaiduRecordSearchResultRecord[] Rows{ get; set; }
        /// <summary>
        /// Complete travels with the page of rows, so a caller can tell whether the result set is
        /// finished.
        /// </summary>
        public bool Complete { get; set; }
    }

    public class BaiduRecordSearchResultRecord
    {
        public int Index { get; set; }
        public int Id { get; set; }
        public string Url { get; set; }
        public string Title { get; set; }
        /// <summary>
        /// Each flag is nullable, which gives three states: yes, no or no value.
        /// </summary>
        public bool? HasRecord { get; set; }
        public bool? HasIndex { get; set; }
        public bool? HasRank { get; set; }
        public string CreateTime { get; set; }
    }

    /// <summary>
    /// Having no access modifier, this class is internal to its assembly, unlike the other models
    /// here.
    /// </summary>
    class BaiduRecordModel
    {
        public List<string> UrlList { get; set; }
    }

    public class KeywordBaiduRecordSaveResultModel
    {
        /// <summary>
        /// The save outcome is reported as two counts, saved and skipped.
        /// </summary>
        public int SuccessCount { get; set; }

        public int SkipCount { get; set; }
    }
}
