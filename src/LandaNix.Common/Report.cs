/*
 * Posts "info" and "exception" reports to api/common/report through HttpClientHelper; every call
 * reduces to Send, which returns true only for a non-null reply whose Code is 0.
 */
using System;
using System.Threading.Tasks;
using LandaNix.Model;

namespace LandaNix
{
    /// <summary>
    /// 向服务器上报运行信息与异常。
    /// </summary>
    public static class Report
    {
        private const string ReportUrl = "api/common/report";

        public static bool ReportInfo(string message)
        {
            return ReportInfo(message, HttpClientHelper.DefaultTimeout);
        }

        public static bool ReportInfo(string message, int timeout)
        {
            return Send("info", message, timeout);
        }

        public static bool ReportException(string message)
        {
            return Send("exception", message, HttpClientHelper.DefaultTimeout);
        }

        public static Task<bool> ReportExceptionAsync(string message)
        {
            // StartNew without a scheduler uses TaskScheduler.Current, which is the thread pool
            // unless called from inside another task.
            return Task.Factory.StartNew(() => ReportException(message));
        }

        private static bool Send(string type, string message, int timeout)
        {
            try
            {
                // A null message is sent as an empty msg; any exception is logged and yields
                // false.
                BaseModel<object> result = HttpClientHelper.PostJsonWithJsonAccept<BaseModel<object>>(ReportUrl, new { type = type, msg = message ?? "" }, timeout);
                return result != null && result.IsSuccess;
            }
            catch (Exception e)
            {
                Logger.Log("Report failed. " + e.Message, true);
                return false;
            }
        }
    }
}
