/*
 * Data shapes for keyword mining results: a total and a list of rows, each carrying a keyword with
 * its index, monthly search, show and click estimates, and prices.
 */
using System;
using System.Collections.Generic;

namespace LandaNix.Model
{
    public class KeywordMiningSearchResultModel
    {
        public int Total { get; set; }
        public List<KeywordMiningSearchResultRecord> Rows { get; set; }
    }

    public class KeywordMiningSearchResultRecord
    {
        public int Index { get; set; }
        public int Id { get; set; }
        public string Keyword { get; set; }
        /// <summary>
        /// The figures are non-nullable ints, so a missing value reads as 0.
        /// </summary>
        public int BaiduIndex { get; set; }
        public int MobileSearchMonthly { get; set; }
        public int PcSearchMonthly { get; set; }
        public int ShowEstimateMonthly { get; set; }
        public int ClickEstimateMonthly { get; set; }
        /// <summary>
        /// Prices use decimal, which keeps exact base-10 values.
        /// </summary>
        public decimal MobilePrice { get; set; }
        public decimal PcPrice { get; set; }
    }
}
