// Stand-in for the tool-api server's account calls (see ToolApiServer.cs): users, text-message codes
// and sign-in tokens are kept in memory; a code is printed instead of being sent.
using System;
using System.Collections.Generic;

public partial class ToolApiServer
{
    private const int NotLoggedInCode = 1000;
    private readonly Dictionary<string, string> _users = new Dictionary<string, string>();
    private readonly Dictionary<string, string> _smsCodes = new Dictionary<string, string>();
    private readonly HashSet<string> _tokens = new HashSet<string>();
    private readonly Random _random = new Random();

    private void AddAccountRoutes()
    {
        _routes["api/user/login"] = Login;
        _routes["api/user/logout"] = r => Authorized(r, () => { lock (_lock) { _tokens.Remove(r.Token); } return Ok(null); });
        _routes["api/user/regsms"] = r => SendCode(r, "reg", false);
        _routes["api/user/resetpwdsms"] = r => SendCode(r, "reset", true);
        _routes["api/user/reg"] = Register;
        _routes["api/user/resetpassword"] = ResetPassword;
    }

    public void AddUser(string userName, string password)
    {
        lock (_lock)
        {
            _users[userName] = password;
        }
    }

    private Reply Authorized(Request request, Func<Reply> action)
    {
        lock (_lock)
        {
            if (string.IsNullOrEmpty(request.Token) || !_tokens.Contains(request.Token))
            {
                return Error(NotLoggedInCode, "登录已失效，请重新登录！");
            }
        }
        return action();
    }

    private Reply Login(Request request)
    {
        string userName = (string)request.Body["userName"] ?? "";
        string password = (string)request.Body["password"] ?? "";
        lock (_lock)
        {
            string saved;
            if (!_users.TryGetValue(userName, out saved) || saved != password)
            {
                return Error(1, "用户名或密码错误！");
            }
            string token = Guid.NewGuid().ToString("N");
            _tokens.Add(token);
            request.Response.Headers["X-Client-Token"] = token;
        }
        return Ok(null);
    }

    private Reply SendCode(Request request, string purpose, bool userMustExist)
    {
        string mobile = (string)request.Body["mobile"] ?? "";
        lock (_lock)
        {
            if (_users.ContainsKey(mobile) != userMustExist)
            {
                return Error(2, userMustExist ? "该手机号码未注册！" : "该手机号码已注册！");
            }
            string code = _random.Next(100000, 1000000).ToString();
            _smsCodes[purpose + mobile] = code;
            Console.WriteLine("[SMS] " + mobile + " " + purpose + " code: " + code);
        }
        return Ok(null);
    }

    private bool TakeCode(string purpose, string mobile, string code)
    {
        string saved;
        if (_smsCodes.TryGetValue(purpose + mobile, out saved) && saved == code)
        {
            _smsCodes.Remove(purpose + mobile);
            return true;
        }
        return false;
    }

    private Reply Register(Request request)
    {
        string userName = (string)request.Body["userName"] ?? "";
        lock (_lock)
        {
            if (_users.ContainsKey(userName))
            {
                return Error(2, "该手机号码已注册！");
            }
            if (!TakeCode("reg", userName, (string)request.Body["checkCode"]))
            {
                return Error(4, "验证码错误！");
            }
            _users[userName] = (string)request.Body["password"] ?? "";
        }
        return Ok(null);
    }

    private Reply ResetPassword(Request request)
    {
        string userName = (string)request.Body["userName"] ?? "";
        lock (_lock)
        {
            if (!_users.ContainsKey(userName))
            {
                return Error(2, "该手机号码未注册！");
            }
            if (!TakeCode("reset", userName, (string)request.Body["checkCode"]))
            {
                return Error(4, "验证码错误！");
            }
            _users[userName] = (string)request.Body["password"] ?? "";
        }
        return Ok(null);
    }
}
