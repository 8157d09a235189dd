using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using LandaNix.Model;
using LandaNix.Seo;
using NPOI.HSSF.UserModel;
using Xunit;

namespace LandaNix.Tests
{
    [Collection("Server")]
    public class ToolTests
    {
        private readonly ServerFixture _fixture;

        public ToolTests(ServerFixture fixture)
        {
            _fixture = fixture;
            _fixture.Server.AddUser("13700000000", "tool1234");
            HttpClientHelper.PostJsonWithJsonAccept<BaseModel<object>>("api/user/login", new { tp = 0, userName = "13700000000", password = "tool1234" });
        }

        [Fact]
        public void GetKeywordListSplitsOnLinesAndCommas()
        {
            // Split on line breaks and on ASCII and full-width commas, trimmed, empty entries
            // dropped; by default duplicates go regardless of case ("a" again and "B"), giving a,
            // b, c, while false keeps all five.
            const string text = "a, b，c\r\n\r\n  a \nB";
            Assert.Equal(new[] { "a", "b", "c" }, BusinessHelper.GetKeywordList(text));
            Assert.Equal(new[] { "a", "b", "c", "a", "B" }, BusinessHelper.GetKeywordList(text, false));
            Assert.Empty(BusinessHelper.GetKeywordList(null));
        }

        [Fact]
        public void SavedMonitorAppearsInTheRankingListWithItsCounts()
        {
            string tag = Guid.NewGuid().ToString("N").Substring(0, 8);
            var before = Service.GetKeywordRankingList(0, 1, 10, "0", "0", tag).Data.SeCountList;
            var model = new KeywordMonitorModel
            {
                KeywordList = new List<string> { tag + "一", tag + "二" },
                UrlList = new List<string> { "www.example.com" },
                SeList = new List<int> { 1, 3 },
                SearchPosition = 1
            };

            // Two keywords times two search engines make four entries; saving the same model again
            // skips all four.
            var saved = Service.EditKeywordMonitor(model);
            Assert.True(saved.IsSuccess);
            Assert.Equal(4, saved.Data.SuccessCount);
            Assert.Equal(0, saved.Data.SkipCount);
            Assert.Equal(4, Service.EditKeywordMonitor(model).Data.SkipCount);

            // Filtering on engine "3" returns only its two rows, yet SeCountList still covers
            // engine 1, which also rose by two.
            var list = Service.GetKeywordRankingList(0, 1, 10, "3", "0", tag);
            Assert.True(list.IsSuccess);
            Assert.Equal(2, list.Data.Total);
            Assert.All(list.Data.Rows, p => Assert.Equal(3, p.SeType));
            Assert.Equal("www.example.com", list.Data.Rows[0].Address);
            Func<List<KeywordSeCountModel>, int, int> count = (l, se) => l.Where(p => p.SeType == se).Sum(p => p.Count);
            Assert.Equal(count(before, 1) + 2, count(list.Data.SeCountList, 1));
            Assert.Equal(count(before, 3) + 2, count(list.Data.SeCountList, 3));

            // Page 2 of size 3 over four rows holds one row, and its Index is 4, so numbering runs
            // across pages.
            var page = Service.GetKeywordRankingList(0, 2, 3, "0", "0", tag);
            Assert.Equal(4, page.Data.Total);
            Assert.Single(page.Data.Rows);
            Assert.Equal(4, page.Data.Rows[0].Index);
        }

        [Fact]
        public void BaiduIndexListHasARowPerKeyword()
        {
            // One row per keyword, in the order given.
            var result = Service.GetKeywordBaiduIndexList(new BaiduIndexQueryModel { KeywordList = new List<string> { "甲", "乙" } });
            Assert.True(result.IsSuccess);
            Assert.Equal(2, result.Data.Total);
            Assert.Equal(new[] { "甲", "乙" }, result.Data.Rows.Select(p => p.Keyword));
        }

        [Fact]
        public void NPOIHelperWritesAnXlsThatReadsBack()
        {
            var table = new DataTable();
            table.Columns.Add("序号");
            table.Columns.Add("关键词");
            table.Rows.Add("1", "关键词一");
            // The null cell must come back as an empty string; LastRowNum is zero-based, so 2
            // means the header row plus both data rows.
            table.Rows.Add("2", null);
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".xls");
            try
            {
                NPOIHelper.Export(table, "排名统计", file);
                using (var stream = File.OpenRead(file))
                {
                    var sheet = new HSSFWorkbook(stream).GetSheet("排名统计");
                    Assert.Equal("关键词", sheet.GetRow(0).GetCell(1).StringCellValue);
                    Assert.Equal("关键词一", sheet.GetRow(1).GetCell(1).StringCellValue);
                    Assert.Equal("", sheet.GetRow(2).GetCell(1).StringCellValue);
                    Assert.Equal(2, sheet.LastRowNum);
                }
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void SingleSelectableCollectionFollowsAndDrivesItsItems()
        {
            var items = new SingleSelectableCollection<TitleItem>();
            // Setting true on an empty collection reads back false; with items, IsSelectedAll is
            // false when none is selected, null when some are and true when all are, and setting
            // it selects or clears every item.
            items.IsSelectedAll = true;
            Assert.False(items.IsSelectedAll);

            items.Add(new TitleItem { Name = "a" });
            items.Add(new TitleItem { Name = "b" });
            Assert.False(items.IsSelectedAll);
            items[0].IsSelected = true;
            Assert.Null(items.IsSelectedAll);
            items[1].IsSelected = true;
            Assert.True(items.IsSelectedAll);

            items.IsSelectedAll = false;
            Assert.All(items, p => Assert.False(p.IsSelected));
            items.IsSelectedAll = true;
            Assert.All(items, p => Assert.True(p.IsSelected));
            items.Add(new TitleItem { Name = "c" });
            Assert.Null(items.IsSelectedAll);
        }
    }
}
