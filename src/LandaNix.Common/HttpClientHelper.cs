/*
 * Sends HTTP GET and POST requests with HttpWebRequest and returns the body either as a string or
 * deserialized from JSON with Json.NET. Relative URLs are prefixed with ConfigManager.PrefixUrl.
 * Each request gets device, version and, when present, tag and token headers from InitRequest, and
 * each successful response can replace ConfigManager.LastToken. Public methods build a query or
 * body and then go through Post and Request, except GetWithAutoSwitchPrefix, which issues its own
 * request. Failures are logged and usually surface as null rather than exceptions. Request falls
 * back to the auxiliary server once on a connection failure, while GetWithAutoSwitchPrefix walks
 * the whole auxiliary list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Web;

namespace LandaNix
{
    public class HttpClientHelper
    {
        private const string ContentTypeFormUrlEncoded = "application/x-www-form-urlencoded";
        private const string ContentTypeJson = "application/json";
        /// <summary>
        /// Forty seconds in milliseconds, used whenever a timeout of 0 is passed.
        /// </summary>
        public const int DefaultTimeout = 40 * 1000;

        /// <summary>
        /// Runs before the class is first used and changes process-wide settings: no default proxy,
        /// up to 1024 connections per host, and TLS 1.2 as the only allowed protocol, which affects
        /// every WebRequest in the process.
        /// </summary>
        static HttpClientHelper()
        {
            WebRequest.DefaultWebProxy = null; //global setting for default proxy to null
            ServicePointManager.DefaultConnectionLimit = 1024;
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
        }

        /// <summary>
        /// Sent as a header on every request, so it should be set before the first call.
        /// </summary>
        public static string DeviceId { get; set; }

        public static string DeviceType { get; set; }

        public static string ClientVersion { get; set; }

        /// <summary>
        /// Pairs are URL-encoded in UTF-8 and joined, so ("q","a b"),("n","1") becomes
        /// "q=a+b&amp;n=1", which Request appends after "?". Any exception from Request, including
        /// its rethrown WebException, returns null. A body that is not valid JSON is logged with
        /// the URL and query and also returns null.
        /// </summary>
        public static T GetResponseWithJsonAccept<T>(string url, IEnumerable<KeyValuePair<string, string>> data = null, int timeout = 0)
            where T : class
        {
            T rt = default(T);

            string param = "";
            string rs = "";
            if (data != null)
            {
                IEnumerable<string> query = data.Select(p => HttpUtility.UrlEncode(p.Key, System.Text.Encoding.UTF8) + "=" + HttpUtility.UrlEncode(p.Value, System.Text.Encoding.UTF8));
                param = string.Join("&", query);
            }
            try
            {
                rs = Request("GET", url, param, "", "", timeout);
            }
            catch (Exception e)
            {
                Logger.Log(string.Format("HttpRequest Exception: {0}", e), true);
                return rt;
            }

            // String results skip Json.NET, which would otherwise expect a quoted JSON string and
            // fail on a raw body.
            if (typeof(T) == typeof(string))
            {
                return rs as T;
            }

            try
            {
                rt = Newtonsoft.Json.JsonConvert.DeserializeObject<T>(rs);
            }
            catch (Exception e)
            {
                Logger.Log(string.Format("url: {0} param: {1} JsonConvert.DeserializeObject<T> Exception: {2}", url, param, e), true);
            }

            return rt;
        }

        /// <summary>
        /// Uses the same encoding as the GET query but sends it as a form body. A non-empty tag
        /// becomes the X-Client-Tag header.
        /// </summary>
        public static T PostResponseWithJsonAccept<T>(string url, IEnumerable<KeyValuePair<string, string>> data, string tag = "")
            where T : class
        {
            string param = "";
            if (data != null)
            {
                param = string.Join("&", data.Select(p => HttpUtility.UrlEncode(p.Key, System.Text.Encoding.UTF8) + "=" + HttpUtility.UrlEncode(p.Value, System.Text.Encoding.UTF8)));
            }

            return Post<T>(url, param, tag, ContentTypeFormUrlEncoded);
        }

        public static T PostJsonWithJsonAccept<T>(string url, object model)
            where T : class, new()
        {
            return PostJsonWithJsonAccept<T>(url, model, DefaultTimeout);
        }

        public static T PostJsonWithJsonAccept<T>(string url, object model, int timeout)
            where T : class, new()
        {
            // The model is serialized with Json.NET, and Request sends it as a UTF-8 body.
            return Post<T>(url, Newtonsoft.Json.JsonConvert.SerializeObject(model), "", ContentTypeJson, timeout);
        }

        /// <summary>
        /// The string is sent as the JSON body as it is, without being serialized again.
        /// </summary>
        public static T PostJsonWithJsonAccept<T>(string url, string data)
            where T : class, new()
        {
            return Post<T>(url, data, "", ContentTypeJson);
        }

        public static string GetResponse(string url)
        {
            return GetResponseWithJsonAccept<string>(url, null, 0);
        }


        public static T GetWithAutoSwitchPrefix<T>(string url)
            where T : class
        {
            return GetWithAutoSwitchPrefix<T>(url, 0);
        }

        /// <summary>
        /// After a WebException, or after a body that fails to parse, a relative URL moves
        /// ConfigManager to the next auxiliary and retries with the same relative path. This
        /// recursion ends once SwitchNextPrefixUrlAuxiliary returns false: with the default
        /// two-entry list and index -1 there are at most three attempts. On success the prefix
        /// stays on the auxiliary that answered until ResetPrefixUrl runs.
        /// </summary>
        public static T GetWithAutoSwitchPrefix<T>(string url, int timeout)
            where T : class
        {
            T rt = default(T);

            // This method never sends a query, so param only appears empty in the log lines.
            string param = "";
            string rs = "";

            bool isAbsoluteUrl = false;
            string fullUrl = url;
            Uri outUri;
            if (Uri.TryCreate(url, UriKind.RelativeOrAbsolute, out outUri))
            {
                if (outUri.IsAbsoluteUri)
                {
                    fullUrl = url;
                    isAbsoluteUrl = true;
                }
                else
                {
                    // Plain concatenation, so a prefix ending in "/" plus "api/x" gives prefix +
                    // "api/x". A string that fails Uri.TryCreate is passed on as it is.
                    fullUrl = ConfigManager.PrefixUrl + url;
                }
            }

            // WebRequest.Create and InitRequest run before the try, so exceptions from them reach
            // the caller.
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(fullUrl);
            InitRequest(request, "", timeout);

            try
            {
                request.Method = "GET";
                WebResponse webResponse = request.GetResponse();
                Encoding encoding = Encoding.UTF8;

                // Takes everything after "charset=", so "application/json; charset=utf-8" gives
                // "utf-8". A null content type or an unknown encoding name throws inside the empty
                // catch and leaves UTF-8.
                try
                {
                    string contentType = webResponse.ContentType;
                    int charsetIndex = contentType.IndexOf("charset=", StringComparison.OrdinalIgnoreCase);
                    string charset = "utf-8";
                    if (charsetIndex > -1)
                    {
                        charset = contentType.Substring(charsetIndex + "charset=".Length);
                    }
                    encoding = Encoding.GetEncoding(charset);
                }
                catch
                {
                }

                using (var reader = new StreamReader(webResponse.GetResponseStream(), encoding))
                {
                    rs = reader.ReadToEnd();
                    // Replaces the stored token only when the header carries text, so a response
                    // without it keeps the previous token.
                    string lastToken = webResponse.Headers["X-Client-Token"];
                    if (!string.IsNullOrWhiteSpace(lastToken))
                    {
                        ConfigManager.LastToken = lastToken;
                    }

                    Logger.Log("GET url: " + fullUrl + Environment.NewLine + "param: " + param + Environment.NewLine + "response: " + rs, true);
                }
            }
            catch (WebException ex)
            {
                string rst = "";
                // A null Response means no HTTP answer arrived, for example a timeout or a refused
                // connection.
                if (ex.Response == null)
                {
                    Logger.Log("Exception. Url: " + fullUrl + " param: " + param + " exceptionDetails: " + Environment.NewLine + ex, true);
                }
                else
                {
                    // An HTTP error status is read only for the log, and rs stays empty, so a
                    // string result is "" and other types deserialize to null.
                    string contentType = ex.Response.ContentType;
                    Encoding encoding = Encoding.UTF8;

                    try
                    {
                        int charsetIndex = contentType.IndexOf("charset=", StringComparison.OrdinalIgnoreCase);
                        string charset = "utf-8";
                        if (charsetIndex > -1)
                        {
                            charset = contentType.Substring(charsetIndex + "charset=".Length);
                        }
                        encoding = Encoding.GetEncoding(charset);
                    }
                    catch
                    {
                    }

                    using (var reader = new StreamReader(ex.Response.GetResponseStream(), encoding))
                    {
                        rst = reader.ReadToEnd();
                    }
                    Logger.Log("Exception. Url: " + fullUrl + " param: " + param + " response: " + Environment.NewLine + rst, true);
                }

                // Absolute URLs never switch prefixes.
                if(!isAbsoluteUrl && ConfigManager.SwitchNextPrefixUrlAuxiliary())
                {
                    return GetWithAutoSwitchPrefix<T>(url, timeout);
                }
            }

            if (typeof(T) == typeof(string))
            {
                return rs as T;
            }

            try
            {
                rt = Newtonsoft.Json.JsonConvert.DeserializeObject<T>(rs);
            }
            catch (Exception e)
            {
                Logger.Log(string.Format("url: {0} param: {1} JsonConvert.DeserializeObject<T> Exception: {2}", url, param, e), true);

                if (!isAbsoluteUrl && ConfigManager.SwitchNextPrefixUrlAuxiliary())
                {
                    return GetWithAutoSwitchPrefix<T>(url, timeout);
                }
            }

            return rt;
        }

        /// <summary>
        /// Nonzero timeouts are used as given in milliseconds. Empty tag and token values are not
        /// sent as headers.
        /// </summary>
        private static void InitRequest(HttpWebRequest request, string tag, int timeout)
        {
            if (timeout != 0)
            {
                request.Timeout = timeout;
            }
            else
            {
                request.Timeout = DefaultTimeout;
            }

            var headers = request.Headers;

            headers.Add("X-Client-DeviceId", DeviceId);
            headers.Add("X-Client-DeviceType", DeviceType);
            headers.Add("X-Client-Version", ClientVersion);
            if (!string.IsNullOrEmpty(tag))
            {
                headers.Add("X-Client-Tag", tag);
            }
            if(!string.IsNullOrEmpty(ConfigManager.LastToken))
            {
                headers.Add("X-Client-Token", ConfigManager.LastToken);
            }
        }

        private static T Post<T>(string url, string content, string tag, string contentType)
            where T : class
        {
            return Post<T>(url, content, tag, contentType, DefaultTimeout);
        }

        /// <summary>
        /// Any exception from Request returns null, and parse failures are logged without the URL
        /// and also return null.
        /// </summary>
        private static T Post<T>(string url, string content, string tag, string contentType, int timeout)
            where T : class
        {
            T rt = default(T);
            string rs = "";

            try
            {
                rs = Request("POST", url, content, tag, contentType, timeout);
            }
            catch (Exception e)
            {
                Logger.Log(string.Format("HttpRequest Exception: {0}", e), true);
                return rt;
            }

            if (typeof(T) == typeof(string))
            {
                return rs as T;
            }

            try
            {
                rt = Newtonsoft.Json.JsonConvert.DeserializeObject<T>(rs);
            }
            catch (Exception e)
            {
                Logger.Log(string.Format("JsonConvert.DeserializeObject<T> Exception: {0}", e), true);
            }

            return rt;
        }

        /// <summary>
        /// Builds the full URL the same way as GetWithAutoSwitchPrefix, puts param in the query
        /// string for GET and in a UTF-8 body for other methods, and returns the raw body. Every
        /// WebException is rethrown after logging, except when the one auxiliary retry takes over.
        /// </summary>
        private static string Request(string method, string url, string param, string tag, string contentType, int timeout)
        {
            string fullUrl = url;
            Uri outUri;
            if(Uri.TryCreate(url, UriKind.RelativeOrAbsolute, out outUri))
            {
                if(outUri.IsAbsoluteUri)
                {
                    fullUrl = url;
                }
                else
                {
                    fullUrl = ConfigManager.PrefixUrl + url;
                }
            }

            // The method name is compared ignoring case, so "get" and "GET" both put param into
            // the URL.
            if (method.Equals("get", StringComparison.OrdinalIgnoreCase) && !string.IsNullOrWhiteSpace(param))
            {
                fullUrl = fullUrl + "?" + param;
            }

            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(fullUrl);

            string rs = "";
            Encoding encoding = Encoding.UTF8;

            InitRequest(request, tag, timeout);

            try
            {
                request.Method = method;
                if (!method.Equals("get", StringComparison.OrdinalIgnoreCase))
                {
                    //serialize form
                    byte[] postData = encoding.GetBytes(param);

                    request.ContentType = contentType;
                    // ContentLength counts bytes, not characters, so "é" counts as 2. It must be
                    // set before GetRequestStream is called.
                    request.ContentLength = postData.Length;

                    using (Stream requestStream = request.GetRequestStream())
                    {
                        requestStream.Write(postData, 0, postData.Length);
                    }
                }


                WebResponse webResponse = request.GetResponse();
                Encoding decoding = Encoding.UTF8;

                try
                {
                    string responseContentType = webResponse.ContentType;
                    int charsetIndex = responseContentType.IndexOf("charset=", StringComparison.OrdinalIgnoreCase);
                    string charset = "utf-8";
                    if (charsetIndex > -1)
                    {
                        charset = responseContentType.Substring(charsetIndex + "charset=".Length);
                    }
                    decoding = Encoding.GetEncoding(charset);
                }
                catch
                {
                }

                using (var reader = new StreamReader(webResponse.GetResponseStream(), decoding))
                {
                    rs = reader.ReadToEnd();
                    string lastToken = webResponse.Headers["X-Client-Token"];
                    if (!string.IsNullOrWhiteSpace(lastToken))
                    {
                        ConfigManager.LastToken = lastToken;
                    }

                    Logger.Log(method + " url: " + fullUrl + Environment.NewLine + "param: " + param + Environment.NewLine + "response: " + rs, true);
                }
            }
            catch (WebException ex)
            {
                string rst = "";
                if (ex.Response == null)
                {
                    Logger.Log("Exception. Url: " + fullUrl + " param: " + param + " exceptionDetails: " + Environment.NewLine + ex, true);

                    // Only a failure with no HTTP response, while the prefix is still the default,
                    // retries. SwitchToPrefixUrlAuxiliary sets IsPrefixUrlSet, so the retried call
                    // cannot retry again. An absolute URL is retried unchanged but still switches
                    // the prefix.
                    if (!ConfigManager.IsPrefixUrlSet)
                    {
                        ConfigManager.SwitchToPrefixUrlAuxiliary();
                        // The retry's result, or its exception, replaces this call's result.
                        return Request(method, url, param, tag, contentType, timeout);
                    }
                }
                else
                {
                    string responseContentType = ex.Response.ContentType;
                    Encoding decoding = Encoding.UTF8;

                    try
                    {
                        int charsetIndex = responseContentType.IndexOf("charset=", StringComparison.OrdinalIgnoreCase);
                        string charset = "utf-8";
                        if (charsetIndex > -1)
                        {
                            charset = responseContentType.Substring(charsetIndex + "charset=".Length);
                        }
                        decoding = Encoding.GetEncoding(charset);
                    }
                    catch
                    {
                    }

                    using (var reader = new StreamReader(ex.Response.GetResponseStream(), decoding))
                    {
                        rst = reader.ReadToEnd();
                    }
                    Logger.Log("Exception. Url: " + fullUrl + " param: " + param + " response: " + Environment.NewLine + rst, true);
                }

                // Rethrows the original WebException, including after HTTP error responses, so
                // Post and GetResponseWithJsonAccept catch it and return null.
                throw;
            }

            return rs;
        }
    }
}
