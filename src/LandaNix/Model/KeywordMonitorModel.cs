/*
 * Data shapes for keyword ranking monitoring: the paged result rows with current, initial and last
 * positions, the request that creates monitors for keyword and URL lists across search engines,
 * and the counts returned by save and batch delete.
 */
using System;
using System.Collections.Generic;

namespace LandaNix.Model
{
    public class KeywordMonitorSearchResultModel
    {
        public int Total { get; set; }
        public KeywordMonitorSearchResultRecord[] Rows { get; set; }
        public bool Complete { get; set; }
    }

    public class KeywordMonitorSearchResultRecord
    {
        public int Index { get; set; }
        public int Id { get; set; }
        public string Keyword { get; set; }
        public string Url { get; set; }

        /// <summary>
        /// 搜索引擎类型1百度2搜狗3360
        /// </summary>
        public int SeType { get; set; }
        /// <summary>
        /// The numeric codes sit next to display strings, so rows can be shown as they are
        /// received.
        /// </summary>
        public string SeTypeDesc { get; set; }
        public int SearchPosition { get; set; }
        /// <summary>
        /// The three positions are nullable, so a row can lack any of them; SearchPosition is
        /// always set.
        /// </summary>
        public int? Position { get; set; }
        public int? InitialPosition { get; set; }
        public int? LastPosition { get; set; }
        public string Snapshot { get; set; }
        public string SearchUrl { get; set; }
        public string PositionDesc { get; set; }
        public string InitialPositionDesc { get; set; }
        /// <summary>
        /// The change is carried as a ready-made string, not computed from the positions.
        /// </summary>
        public string PositionChangeDesc { get; set; }
        public string CreateTimeDesc { get; set; }
    }

    public class KeywordMonitorModel
    {
        public int Id { get; set; }
        /// <summary>
        /// A single request carries lists of keywords and URLs, plus a flag marking it as a batch.
        /// </summary>
        public bool IsBatch { get; set; }
        public List<string> KeywordList { get; set; }
        public List<string> UrlList { get; set; }
        public string BaiduXzh { get; set; }
        /// <summary>
        /// Holds several integer engine codes, while each result row holds one SeType.
        /// </summary>
        public List<int> SeList { get; set; }
        public int SearchPosition { get; set; }
    }

    /// <summary>
    /// Save reports how many entries were stored and how many were skipped.
    /// </summary>
    public class KeywordMonitorSaveResultModel
    {
        public int SuccessCount { get; set; }

        public int SkipCount { get; set; }
    }

    /// <summary>
    /// Batch delete reports one count.
    /// </summary>
    public class KeywordMonitorDeleteBatchResultModel
    {
        public int Count { get; set; }

    }
}
