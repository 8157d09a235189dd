using System.Collections.Generic;
using LandaNix.Model;

namespace LandaNix
{
    /// <summary>
    /// 工具页面的服务器接口。应答为空时返回网络不可用的模型；-1 与 1000 交给 ServiceLogin 处理（重启、下线）。
    /// </summary>
    public static class Service
    {
        public static BaseModel<BaiduIndexSearchResultModel> GetKeywordBaiduIndexList(BaiduIndexQueryModel model)
        {
            return Check(HttpClientHelper.PostJsonWithJsonAccept<BaseModel<BaiduIndexSearchResultModel>>("api/keyword/getbaiduindexlist", model));
        }

        internal static BaseModel<KeywordBaiduRecordSaveResultModel> EditKeywordBaiduRecordUrl(BaiduRecordModel model)
        {
            return Check(HttpClientHelper.PostJsonWithJsonAccept<BaseModel<KeywordBaiduRecordSaveResultModel>>("api/keyword/editbaidurecordurl", model));
        }

        public static BaseModel<KeywordMonitorSaveResultModel> EditKeywordMonitor(KeywordMonitorModel model)
        {
            return Check(HttpClientHelper.PostJsonWithJsonAccept<BaseModel<KeywordMonitorSaveResultModel>>("api/keyword/editmonitor", model));
        }

        public static BaseModel<KeywordRankingListModel> GetKeywordRankingList(int taskId, int pageIndex, int pageSize, string seType, string position, string keyword)
        {
            var data = new Dictionary<string, string>
            {
                { "taskId", taskId.ToString() },
                { "pageIndex", pageIndex.ToString() },
                { "pageSize", pageSize.ToString() },
                { "seType", seType },
                { "position", position },
                { "keyword", keyword ?? "" }
            };
            return Check(HttpClientHelper.GetResponseWithJsonAccept<BaseModel<KeywordRankingListModel>>("api/keyword/getrankinglist", data));
        }

        private static BaseModel<T> Check<T>(BaseModel<T> model)
        {
            if (model == null)
            {
                return new BaseModel<T>() { Code = int.MinValue, Msg = Const.VisitServerFailure };
            }
            if (model.Code == -1 || model.Code == 1000)
            {
                ServiceLogin.CheckNewVersion(model.Code);
                ServiceLogin.CheckUser(model.Code, model.Msg);
            }
            return model;
        }
    }
}
