/*
 * Exercises HttpClientHelper against the ToolApiServer that ServerFixture runs on port 18080, the
 * address in the shipped config. The first test covers a typed GET, a raw GET and a missing route;
 * the second shows that a login leaves its token in ConfigManager.LastToken and that a later post
 * is accepted with it.
 */
using System.Collections.Generic;
using System.Net;
using LandaNix.Model;
using Newtonsoft.Json.Linq;
using Xunit;

namespace LandaNix.Tests
{
    [Collection("Server")]
    public class HttpClientHelperTests
    {
        private readonly ServerFixture _fixture;

        public HttpClientHelperTests(ServerFixture fixture)
        {
            _fixture = fixture;
        }

        [Fact]
        public void GetReadsTheModelAndNullForAMissingRoute()
        {
            _fixture.Server.ClientVersion = "2.3.4.5";
            var model = HttpClientHelper.GetResponseWithJsonAccept<BaseModel<BootstrapModel>>("api/common/bootstrap");
            Assert.True(model.IsSuccess);
            Assert.Equal("2.3.4.5", model.Data.ClientVersion);

            Assert.Contains("\"Code\":0", HttpClientHelper.GetResponse("api/common/bootstrap"));
            // A route the server lacks yields null rather than an exception.
            Assert.Null(HttpClientHelper.GetResponseWithJsonAccept<BaseModel<JObject>>("api/none"));

            // The helper offers TLS 1.2, which servers that refuse older versions need, and never SSL 3.0.
            Assert.Equal(SecurityProtocolType.Tls12, ServicePointManager.SecurityProtocol & (SecurityProtocolType.Tls12 | SecurityProtocolType.Ssl3));
        }

        [Fact]
        public void LoginTokenIsKeptAndSentWithLaterPosts()
        {
            _fixture.Server.AddUser("13900000001", "pass1234");
            // Cleared first so the assertion below proves this login set the token.
            ConfigManager.ClearLastToken();

            var login = HttpClientHelper.PostJsonWithJsonAccept<BaseModel<object>>("api/user/login",
                new { tp = 0, userName = "13900000001", password = "pass1234" });
            Assert.True(login.IsSuccess);
            Assert.False(string.IsNullOrEmpty(ConfigManager.LastToken));

            var logout = HttpClientHelper.PostResponseWithJsonAccept<BaseModel<object>>("api/user/logout", null);
            Assert.True(logout.IsSuccess);

            // After the logout, a second logout, this time with a form field, comes back with Code
            // 1000 instead of success.
            var again = HttpClientHelper.PostResponseWithJsonAccept<BaseModel<object>>("api/user/logout",
                new[] { new KeyValuePair<string, string>("x", "1") });
            Assert.Equal(1000, again.Code);
        }
    }
}
