using Xunit;

namespace LandaNix.Tests
{
    [Collection("Server")]
    public class LoginTests
    {
        private readonly ServerFixture _fixture;

        public LoginTests(ServerFixture fixture)
        {
            _fixture = fixture;
        }

        /// <summary>
        /// Empty input gets the prompt to enter a number; ten digits, a leading 2 and a leading
        /// space all get the invalid-number message, so input is not trimmed.
        /// </summary>
        [Theory]
        [InlineData("", false, "请输入手机号码！")]
        [InlineData("1380000000", false, "请输入正确的手机号码！")]
        [InlineData("23800000000", false, "请输入正确的手机号码！")]
        [InlineData(" 13800000000", false, "请输入正确的手机号码！")]
        public void CheckMobile(string text, bool valid, string message)
        {
            string actual;
            Assert.Equal(valid, BusinessHelperLogin.CheckMobile(text, false, out actual));
            Assert.Equal(message, actual);
        }

        /// <summary>
        /// For an existing password (isNew false) only emptiness is rejected, so "a" passes; a new
        /// one must be 6 to 20 characters, contain no space, and mix letters and digits.
        /// </summary>
        [Theory]
        [InlineData("", false, false, "请输入密码！")]
        [InlineData("a", false, true, "")]
        [InlineData("abc12", true, false, "密码长度须为6-20位！")]
        [InlineData("abc 12345", true, false, "密码不能包含空格！")]
        [InlineData("abcdefgh", true, false, "密码须同时包含字母和数字！")]
        [InlineData("12345678", true, false, "密码须同时包含字母和数字！")]
        [InlineData("abc12345", true, true, "")]
        public void CheckPasswordAppliesTheRulesToNewPasswordsOnly(string text, bool isNew, bool valid, string message)
        {
            string actual;
            Assert.Equal(valid, BusinessHelperLogin.CheckPassword(text, isNew, false, out actual));
            Assert.Equal(message, actual);
        }

        [Fact]
        public void BootstrapReadsTheServersVersionsAndFlags()
        {
            _fixture.Server.ClientVersion = "1.2.3.4";
            _fixture.Server.ClientAutoStart = false;
            var model = ServiceLogin.Bootstrap();
            // Restored straight after the call, before any assert can fail, so other tests sharing
            // the server see the default.
            _fixture.Server.ClientAutoStart = true;

            Assert.True(model.IsSuccess);
            Assert.Equal("1.2.3.4", model.Data.ClientVersion);
            Assert.False(model.Data.ClientAutoStart);
            Assert.Equal("task-key", model.Data.UpdateTaskKey);
        }
    }
}
