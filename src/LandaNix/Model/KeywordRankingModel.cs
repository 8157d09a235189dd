/*
 * Data shapes for a keyword ranking list: a page of items with engine, position, snapshot and
 * search links, the update time, keyword progress totals and per-engine counts.
 */
using System;
using System.Collections.Generic;

namespace LandaNix.Model
{
    public class KeywordRankingListItemModel
    {
        public int Index { get; set; }
        public int Id { get; set; }
        public string Keyword { get; set; }
        /// <summary>
        /// Nullable here, although the other models declare SeType as a plain int.
        /// </summary>
        public int? SeType { get; set; }
        public string SeTypeDesc { get; set; }
        /// <summary>
        /// Position is a string here, not a number as in the monitor and task models.
        /// </summary>
        public string Position { get; set; }
        public string Snapshot { get; set; }
        public string SearchUrl { get; set; }
        public int? SeResultCount { get; set; }
        public string CreateTime { get; set; }
        public string Address { get; set; }
    }

    public class KeywordRankingListModel
    {
        public int Total { get; set; }
        public KeywordRankingListItemModel[] Rows { get; set; }
        public string UpdateTime { get; set; }
        /// <summary>
        /// KeywordTotal and KeywordComplete form a progress pair, for example 40 and 25 means 25 of
        /// 40 keywords done.
        /// </summary>
        public int KeywordTotal { get; set; }
        public int KeywordComplete { get; set; }

        /// <summary>
        /// Each entry pairs one engine code with a count, so the list holds one figure per engine.
        /// </summary>
        public List<KeywordSeCountModel> SeCountList { get; set; }
    }

    public class KeywordSeCountModel
    {
        public int SeType { get; set; }
        public int Count { get; set; }
    }
}
