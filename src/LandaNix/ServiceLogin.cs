/*
 * Wraps the web service calls for startup bootstrap, the update list and the account actions: sign
 * in, sign out, registration, text-message codes and password reset. Each call goes through
 * HttpClientHelper and returns a BaseModel. When the helper yields null, the caller gets a
 * substitute model with Code int.MinValue and a network-unavailable message instead of null.
 * Except for Bootstrap, every reply's code is also inspected: -1 restarts the launcher and 1000
 * triggers a single sign-out notice, and both run on the main thread.
 */
namespace LandaNix
{
    using System;
    using System.Collections.Generic;
    using System.Threading;
    using System.Web;
    using System.Windows;
    using LandaNix.Model;
    using LandaNix.CommandLineParser;

    public class ServiceLogin
    {
        public static BaseModel<BootstrapModel> Bootstrap()
        {
            // Unlike the other calls, this one uses the prefix-switching GET helper and skips the
            // code checks, so a -1 or 1000 reply here does not restart or sign out.
            BaseModel<BootstrapModel> model = HttpClientHelper.GetWithAutoSwitchPrefix<BaseModel<BootstrapModel>>
                (
                    "api/common/bootstrap",
                    5000
                );

            if (model == null)
            {
                model = new BaseModel<BootstrapModel>()
                {
                    Code = int.MinValue,
                    Msg = "当前网络不可用，请检查你的网络设置"
                };
            }

            return model;
        }

        public static BaseModel<List<AssemblyInfo>> GetUpdateAssemblies()
        {
            return GetServiceResult<List<AssemblyInfo>>("api/common/getupdateassemblies?isMain=true", null);
        }

        /// <summary>
        /// Posts the three values as JSON properties with the 40000 timeout of the two-argument
        /// PostJson overload (HttpClientHelper.DefaultTimeout); the result's Code and Msg carry the service's verdict.
        /// </summary>
        public static BaseModel<object> Login(int tp, string userName, string password)
        {
            return PostJson<object>(
                "api/user/login",
                new
                    {
                        tp = tp,
                        userName = userName,
                        password = password
                    }
            );
        }

        public static BaseModel<object> Logout()
        {
            // Sends an empty string as the body and a 1000 timeout, far shorter than the 40000
            // used by the other account calls.
            return PostJson<object>(
                "api/user/logout",
                "",
                1000
            );
        }

        public static BaseModel<object> Register(
            string userName,
            string checkCode,
            string password,
            string invitationCode)
        {
            return PostJson<object>(
                "api/user/reg",
                new
                {
                    userName = userName,
                    checkCode = checkCode,
                    password = password,
                    invitationCode = invitationCode
                }
            );
        }

        public static BaseModel<object> SendRegisterCheckCode(string mobile)
        {
            return PostJson<object>(
                "api/user/regsms",
                new
                {
                    mobile = mobile
                }
            );
        }

        public static BaseModel<object> SendResetPwdCheckCode(string mobile)
        {
            return PostJson<object>(
                "api/user/resetpwdsms",
                new
                {
                    mobile = mobile
                }
            );
        }

        public static BaseModel<object> ResetPassword(
            string userName,
            string checkCode,
            string password
        )
        {
            return PostJson<object>(
                "api/user/resetpassword",
                new
                {
                    userName = userName,
                    checkCode = checkCode,
                    password = password
                }
            );
        }

        /// <summary>
        /// Shares its pattern with PostServiceResult and PostJson: a null reply becomes the
        /// int.MinValue model, and a real reply runs the version and user checks before it is
        /// returned. The trailing 0 is passed straight to the helper.
        /// </summary>
        static BaseModel<T> GetServiceResult<T>(
            string url,
            IEnumerable<KeyValuePair<string, string>> data = null)
        {
            BaseModel<T> baseModel = HttpClientHelper.GetResponseWithJsonAccept<BaseModel<T>>(url, data, 0);

            if (baseModel != null)
            {
                CheckNewVersion(baseModel.Code);

                CheckUser(baseModel.Code, baseModel.Msg);
            }
            else
            {
                baseModel = new BaseModel<T>()
                {
                    Code = int.MinValue,
                    Msg = "当前网络不可用，请检查你的网络设置"
                };
            }

            return baseModel;
        }

        static BaseModel<T> PostServiceResult<T>(
            string url,
            IEnumerable<KeyValuePair<string, string>> data
        ) where T : class, new()
        {
            BaseModel<T> baseModel = HttpClientHelper.PostResponseWithJsonAccept<BaseModel<T>>(
                url,
                data,
                ""
            );

            if (baseModel != null)
            {
                CheckNewVersion(baseModel.Code);

                CheckUser(baseModel.Code, baseModel.Msg);
            }
            else
            {
                baseModel = new BaseModel<T>()
                {
                    Code = int.MinValue,
                    Msg = "当前网络不可用，请检查你的网络设置"
                };
            }

            return baseModel;
        }

        static BaseModel<T> PostJson<T>(
            string url,
            object data
        ) where T : class, new()
        {
            return PostJson<T>(
                url,
                data,
                HttpClientHelper.DefaultTimeout
            );
        }

        /// <summary>
        /// The timeout goes straight to HttpClientHelper; the two-argument overload fixes it at
        /// HttpClientHelper.DefaultTimeout.
        /// </summary>
        static BaseModel<T> PostJson<T>(
            string url,
            object data,
            int timeout
        ) where T : class, new()
        {
            BaseModel<T> baseModel = HttpClientHelper.PostJsonWithJsonAccept<BaseModel<T>>(
                url,
                data,
                timeout
            );

            if (baseModel != null)
            {
                CheckNewVersion(baseModel.Code);

                CheckUser(baseModel.Code, baseModel.Msg);
            }
            else
            {
                baseModel = new BaseModel<T>()
                {
                    Code = int.MinValue,
                    Msg = "当前网络不可用，请检查你的网络设置"
                };
            }

            return baseModel;
        }

        /// <summary>
        /// Code -1 restarts the launcher. Off the main thread, the call is queued to
        /// Launcher.Dispatcher at Send priority with BeginInvoke, so it runs asynchronously and the
        /// request method returns its model before the restart happens.
        /// </summary>
        internal static void CheckNewVersion(int code)
        {
            if (code == -1)
            {
                if (Thread.CurrentThread.ManagedThreadId == Launcher.MainThreadId)
                {
                    ReportHasUpdate();
                }
                else
                {
                    Launcher.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Send, (Action)(() => ReportHasUpdate()));
                }
            }
        }

        /// <summary>
        /// Code 1000 is handed to ReportNotFindUser the same way, with the reply's message captured
        /// in the queued delegate.
        /// </summary>
        internal static void CheckUser(int code, string msg)
        {
            if (code == 1000)
            {
                if (Thread.CurrentThread.ManagedThreadId == Launcher.MainThreadId)
                {
                    ReportNotFindUser(msg);
                }
                else
                {
                    Launcher.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Send, (Action)(() => ReportNotFindUser(msg)));
                }
            }
        }

        static void ReportHasUpdate()
        {
            Launcher.Restart();
        }

        static void ReportNotFindUser(string msg)
        {
            // CompareExchange flips Launcher.HasLogout from 0 to 1 only for the first caller, so
            // concurrent or repeated 1000 replies show the message and sign out at most once;
            // nothing here resets the flag.
            if (Interlocked.CompareExchange(ref Launcher.HasLogout, 1, 0) == 0)
            {
                Launcher.ShowMessage(msg, "");

                // The sign-out callback runs only when the main window exists and is visible; the
                // null-conditional makes a missing window count as not visible.
                if (Launcher.MainWindow?.Visibility == Visibility.Visible)
                {
                    Launcher.LogoutCallback?.Invoke();
                }
            }
        }
    }
}
