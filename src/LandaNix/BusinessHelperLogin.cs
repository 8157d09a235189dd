using System.Linq;
using System.Text.RegularExpressions;

namespace LandaNix
{
    /// <summary>
    /// The rules the sign-in, registration and password-reset forms check before a request.
    /// </summary>
    public static class BusinessHelperLogin
    {
        public const int PasswordMinLength = 6;
        public const int PasswordMaxLength = 20;
        private static readonly Regex _MobileRegex = new Regex(@"^1[3-9]\d{9}$");

        /// <summary>
        /// A mainland mobile number: 11 digits starting with 13 to 19.
        /// </summary>
        public static bool CheckMobile(string text, bool allowEmpty, out string message)
        {
            message = "";
            if (string.IsNullOrEmpty(text))
            {
                if (allowEmpty)
                {
                    return true;
                }
                message = "请输入手机号码！";
                return false;
            }
            if (!_MobileRegex.IsMatch(text))
            {
                message = "请输入正确的手机号码！";
                return false;
            }
            return true;
        }

        /// <summary>
        /// Signing in only needs a password; a new password (registration, reset) must be 6 to 20
        /// characters without spaces, with both letters and digits.
        /// </summary>
        public static bool CheckPassword(string text, bool isNewPassword, bool allowEmpty, out string message)
        {
            message = "";
            if (string.IsNullOrEmpty(text))
            {
                if (allowEmpty)
                {
                    return true;
                }
                message = "请输入密码！";
                return false;
            }
            if (!isNewPassword)
            {
                return true;
            }
            if (text.Length < PasswordMinLength || text.Length > PasswordMaxLength)
            {
                message = string.Format("密码长度须为{0}-{1}位！", PasswordMinLength, PasswordMaxLength);
                return false;
            }
            if (text.Any(char.IsWhiteSpace))
            {
                message = "密码不能包含空格！";
                return false;
            }
            if (!text.Any(p => p >= '0' && p <= '9') || !text.Any(p => (p >= 'a' && p <= 'z') || (p >= 'A' && p <= 'Z')))
            {
                message = "密码须同时包含字母和数字！";
                return false;
            }
            return true;
        }
    }
}
