// Stand-in for the tool-api server's tool calls (see ToolApiServer.cs): monitors and Baidu record URLs
// are kept in memory. There is no search engine and no Baidu index source here, so ranking rows say
// that no position is known and index values stay empty.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

public partial class ToolApiServer
{
    private static readonly Dictionary<int, string> _SeNames = new Dictionary<int, string>
    {
        { 1, "百度" }, { 2, "手机百度" }, { 3, "360搜索" }, { 5, "搜狗搜索" }, { 8, "神马搜索" }, { 9, "今日头条" }
    };

    private static readonly Dictionary<int, string> _SeSearchUrls = new Dictionary<int, string>
    {
        { 1, "https://www.baidu.com/s?wd=" }, { 2, "https://m.baidu.com/s?word=" }, { 3, "https://www.so.com/s?q=" },
        { 5, "https://www.sogou.com/web?query=" }, { 8, "https://m.sm.cn/s?q=" }, { 9, "https://so.toutiao.com/search?keyword=" }
    };

    private readonly List<MonitorRecord> _monitors = new List<MonitorRecord>();
    private readonly HashSet<string> _recordUrls = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
    private int _lastTaskId;

    private void AddToolRoutes()
    {
        _routes["api/keyword/getbaiduindexlist"] = r => Authorized(r, () => BaiduIndexList(r));
        _routes["api/keyword/editbaidurecordurl"] = r => Authorized(r, () => EditBaiduRecordUrl(r));
        _routes["api/keyword/editmonitor"] = r => Authorized(r, () => EditMonitor(r));
        _routes["api/keyword/getrankinglist"] = r => Authorized(r, () => RankingList(r));
    }

    private static List<string> Strings(JObject body, string name)
    {
        var token = body.GetValue(name, StringComparison.OrdinalIgnoreCase) as JArray;
        return token == null ? new List<string>() : token.Select(p => ((string)p ?? "").Trim()).Where(p => p.Length > 0).ToList();
    }

    private Reply BaiduIndexList(Request request)
    {
        var keywords = Strings(request.Body, "KeywordList");
        var rows = keywords.Select((k, i) => new { Index = i + 1, Id = i + 1, Keyword = k, PcAndMobileIndex = (int?)null, PcIndex = (int?)null, MobileIndex = (int?)null }).ToList();
        return Ok(new { Total = rows.Count, Rows = rows });
    }

    private Reply EditBaiduRecordUrl(Request request)
    {
        var urls = Strings(request.Body, "UrlList");
        if (urls.Count == 0)
        {
            return Error(5, "请输入网址！");
        }
        int success = 0;
        lock (_lock)
        {
            foreach (var url in urls)
            {
                if (_recordUrls.Add(url))
                {
                    success++;
                }
            }
        }
        return Ok(new { SuccessCount = success, SkipCount = urls.Count - success });
    }

    /// <summary>
    /// One monitor per keyword, URL and engine: a batch pairs the n-th keyword with the n-th URL,
    /// a single monitor takes every keyword for each URL. One already held is skipped.
    /// </summary>
    private Reply EditMonitor(Request request)
    {
        var keywords = Strings(request.Body, "KeywordList");
        var urls = Strings(request.Body, "UrlList");
        var seList = (request.Body.GetValue("SeList", StringComparison.OrdinalIgnoreCase) as JArray ?? new JArray()).Select(p => (int)p).ToList();
        bool isBatch = (bool?)request.Body.GetValue("IsBatch", StringComparison.OrdinalIgnoreCase) ?? false;
        if (keywords.Count == 0 || urls.Count == 0)
        {
            return Error(5, "请输入关键词和域名/网址！");
        }
        if (seList.Count == 0 || seList.Any(p => !_SeNames.ContainsKey(p)))
        {
            return Error(6, "请选择搜索引擎！");
        }
        var pairs = isBatch
            ? keywords.Zip(urls, (k, u) => new { Keyword = k, Url = u }).ToList()
            : urls.SelectMany(u => keywords, (u, k) => new { Keyword = k, Url = u }).ToList();
        int success = 0, skip = 0;
        lock (_lock)
        {
            int taskId = ++_lastTaskId;
            foreach (var pair in pairs)
            {
                foreach (int se in seList)
                {
                    if (_monitors.Any(m => m.SeType == se && string.Equals(m.Keyword, pair.Keyword, StringComparison.OrdinalIgnoreCase) && string.Equals(m.Url, pair.Url, StringComparison.OrdinalIgnoreCase)))
                    {
                        skip++;
                        continue;
                    }
                    _monitors.Add(new MonitorRecord { Id = _monitors.Count + 1, TaskId = taskId, Keyword = pair.Keyword, Url = pair.Url, SeType = se, CreateTime = DateTime.Now });
                    success++;
                }
            }
        }
        return Ok(new { SuccessCount = success, SkipCount = skip });
    }

    private Reply RankingList(Request request)
    {
        int taskId = ParseInt(request.Query["taskId"], 0);
        int pageIndex = Math.Max(1, ParseInt(request.Query["pageIndex"], 1));
        int pageSize = Math.Max(1, ParseInt(request.Query["pageSize"], 10));
        int seType = ParseInt(request.Query["seType"], 0);
        int position = ParseInt(request.Query["position"], 0);
        string keyword = (request.Query["keyword"] ?? "").Trim();
        List<MonitorRecord> task, rows;
        lock (_lock)
        {
            task = _monitors.Where(m => taskId == 0 || m.TaskId == taskId).ToList();
        }
        // No search ran, so no record has a position and a position filter leaves none.
        rows = task.Where(m => (seType == 0 || m.SeType == seType)
                && (keyword.Length == 0 || m.Keyword.IndexOf(keyword, StringComparison.OrdinalIgnoreCase) >= 0)
                && position == 0).ToList();
        int skip = (int)Math.Min(int.MaxValue, (long)(pageIndex - 1) * pageSize);
        var page = rows.Skip(skip).Take(pageSize).Select((m, i) => new
        {
            Index = skip + i + 1,
            Id = m.Id,
            Keyword = m.Keyword,
            SeType = m.SeType,
            SeTypeDesc = _SeNames[m.SeType],
            Position = "未查询",
            Snapshot = "",
            SearchUrl = _SeSearchUrls[m.SeType] + Uri.EscapeDataString(m.Keyword),
            SeResultCount = (int?)null,
            CreateTime = m.CreateTime.ToString("yyyy-MM-dd HH:mm:ss"),
            Address = m.Url
        }).ToList();
        return Ok(new
        {
            Total = rows.Count,
            Rows = page,
            UpdateTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"),
            KeywordTotal = task.Count,
            KeywordComplete = task.Count,
            SeCountList = task.GroupBy(m => m.SeType).Select(g => new { SeType = g.Key, Count = g.Count() }).ToList()
        });
    }

    private static int ParseInt(string text, int value)
    {
        int result;
        return int.TryParse(text, out result) ? result : value;
    }

    private class MonitorRecord
    {
        public int Id;
        public int TaskId;
        public string Keyword;
        public string Url;
        public int SeType;
        public DateTime CreateTime;
    }
}
