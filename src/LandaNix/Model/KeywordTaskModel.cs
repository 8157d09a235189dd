/*
 * Data shapes for keyword tasks: a page of task rows, and the request that defines a task from
 * keywords, marks, engine codes, a position and optional meta keyword lists.
 */
using System;
using System.Collections.Generic;

namespace LandaNix.Model
{
    public class KeywordTaskSearchResultModel
    {
        public int Total { get; set; }
        public KeywordTaskSearchResultRecord[] Rows { get; set; }
    }

    public class KeywordTaskSearchResultRecord
    {
        public int Index { get; set; }
        public int Id { get; set; }
        /// <summary>
        /// Flag appears both on each row and in the request, so it travels both ways.
        /// </summary>
        public int Flag { get; set; }
        public string Keyword { get; set; }
        public string DomainName { get; set; }
        public string BaiduXzh { get; set; }
        public string IdentifyingMark { get; set; }
        // 搜索引擎类型1百度2搜狗3360
        public int? SeType { get; set; }
        public string SeTypeDesc { get; set; }
        public int Position { get; set; }
        public string PositionDesc { get; set; }
        public string CreateTime { get; set; }
        /// <summary>
        /// Each row carries its own Total and Complete counts, separate from the page-level Total.
        /// </summary>
        public int Total { get; set; }
        public int Complete { get; set; }
    }

    /// <summary>
    /// A typed string value: Type says which kind of mark Value holds.
    /// </summary>
    public  class MarkModel
    {
        public int Type { get; set; }
        public string Value { get; set; }
    }

    public class KeywordTaskModel
    {
        public int Id { get; set; }
        public int Flag { get; set; }
        public List<string> KeywordList { get; set; }
        /// <summary>
        /// MarkList carries one Type per mark, while MarkType gives a single type for the whole
        /// request.
        /// </summary>
        public List<MarkModel> MarkList { get; set; }
        public int MarkType { get; set; }
        public List<int> SeList { get; set; }

        public int Position { get; set; }

        /// <summary>
        /// Holds four word lists instead of a flat KeywordList; both can be set on one request.
        /// </summary>
        public MetaKeywordsModel MetaKeywords { get; set; }
    }
}
