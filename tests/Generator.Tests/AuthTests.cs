using System;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using AlraVan.ServerStub;
using UnityEditor;
using Xunit;

namespace AlraVan.Tests
{
    public class AuthTests
    {
        private const string PASSWORD = "secret123";

        private static AuthService NewAuth()
        {
            var auth = new AuthService(Config.SERVER_URL);
            auth.PreInitialize(new DeviceFingerprintResult(), DeviceFingerprint.GetInfo(), null, null);
            return auth;
        }

        /// <summary>
        /// Ten random hex characters per call give each test an address not yet registered. The
        /// qq.com domain passes the common-mailbox check that rejects example.com.
        /// </summary>
        private static string NewEmail() => "u" + Guid.NewGuid().ToString("N").Substring(0, 10) + "@qq.com";

        /// <summary>
        /// Gives the last code the test server issued for this address and purpose, or null if none
        /// was sent.
        /// </summary>
        private static string Code(string email, string type) => TestEnvironment.Server.LastCode(email, type);

        /// <summary>
        /// 注册一个新账号并以其 Token 登录
        /// </summary>
        private static (AuthService auth, string email) SignedUp()
        {
            var auth = NewAuth();
            var email = NewEmail();
            auth.SendCodeSync(email, "register");
            auth.UpdateToken(auth.RegisterSync(email, PASSWORD, Code(email, "register")).token);
            return (auth, email);
        }

        [Fact]
        public void SendCode_IssuesSixDigitCode()
        {
            var email = NewEmail();
            var result = NewAuth().SendCodeSync(email, "register");

            Assert.True(result.success, result.message);
            Assert.Matches("^[0-9]{6}$", Code(email, "register"));
            Assert.Null(Code(email, "reset"));
        }

        [Fact]
        public void Register_KeepsTokenAndUsername()
        {
            var auth = NewAuth();
            var email = NewEmail();
            auth.SendCodeSync(email, "register");
            // Picks a code that is certain to differ from the real one, so the first attempt must
            // fail.
            var wrongCode = Code(email, "register") == "000000" ? "111111" : "000000";
            Assert.False(auth.RegisterSync(email, PASSWORD, wrongCode).success);

            var result = auth.RegisterSync(email, PASSWORD, Code(email, "register"));

            Assert.True(result.success, result.message);
            Assert.False(string.IsNullOrEmpty(result.token));
            Assert.Equal((email, "free", 0), (result.user.email, result.user.plan, result.user.credits));
            Assert.Equal(email, auth.Username);

            // A second registration with a fresh, valid code must still be refused, because the
            // address is already taken.
            auth.SendCodeSync(email, "register");
            var again = auth.RegisterSync(email, PASSWORD, Code(email, "register"));
            Assert.False(again.success);
            Assert.Contains("已注册", again.message);
        }

        [Fact]
        public void Login_GivesTokenAndUser()
        {
            var (_, email) = SignedUp();
            var auth = NewAuth();

            var result = auth.LoginSync(email, PASSWORD);

            Assert.True(result.success, result.message);
            Assert.False(string.IsNullOrEmpty(result.token));
            Assert.Equal(email, result.user.email);
            Assert.Equal(email, auth.Username);
            Assert.False(NewAuth().LoginSync(email, "wrong1234").success);
        }

        [Fact]
        public void ResetPassword_ThenLogInWithNewPassword()
        {
            var (auth, email) = SignedUp();
            auth.SendCodeSync(email, "reset");

            var result = auth.ResetPasswordSync(email, "changed456", Code(email, "reset"));

            Assert.True(result.success, result.message);
            Assert.False(NewAuth().LoginSync(email, PASSWORD).success);
            Assert.True(NewAuth().LoginSync(email, "changed456").success);
            Assert.False(auth.ResetPasswordSync(email, "again789x", "123456").success);
        }

        [Fact]
        public void Logout_ClearsTokenAndSavedPrefs()
        {
            var (auth, _) = SignedUp();
            Assert.NotEqual("", EditorPrefs.GetString("alravan_token", ""));

            auth.LogoutSync();

            Assert.Null(auth.Token);
            Assert.Null(auth.Username);
            Assert.Equal("", EditorPrefs.GetString("alravan_token", ""));
        }

        [Fact]
        public void TryRefreshToken_GivesNewTokenForSameAccount()
        {
            var (auth, email) = SignedUp();
            var oldToken = auth.Token;

            var newToken = auth.TryRefreshTokenSync();

            Assert.False(string.IsNullOrEmpty(newToken));
            Assert.NotEqual(oldToken, newToken);
            Assert.Equal(newToken, auth.Token);
            Assert.Equal(email, auth.GetAuthSync(newToken).Email);
            // A service that holds no token gets null instead of a token.
            Assert.Null(NewAuth().TryRefreshTokenSync());
        }

        [Fact]
        public void CheckServerStatus_OnlineOrOffline()
        {
            var status = NewAuth().CheckServerStatusSync();
            Assert.Equal((true, "1.0.0-stub"), (status.online, status.version));

            // Port 1 on loopback is expected to have no listener, so the status check must report
            // offline with an error rather than throw.
            var offline = new AuthService("http://127.0.0.1:1");
            offline.PreInitialize(new DeviceFingerprintResult(), DeviceFingerprint.GetInfo(), null, null);
            var down = offline.CheckServerStatusSync();
            Assert.False(down.online);
            Assert.NotNull(down.error);
        }

        [Fact]
        public void GetAuth_ReportsSubscription()
        {
            var (auth, email) = SignedUp();
            var free = auth.GetAuthSync(auth.Token);
            Assert.Equal((true, AuthType.Free, "free", 0), (free.Valid, free.Type, free.Plan, free.Credits));

            TestEnvironment.Server.SetPlan(email, "professional", 50);
            // Without clearing the cache, GetAuth could return the earlier free-plan result.
            auth.ClearAuthCache();
            var paid = auth.GetAuthSync(auth.Token);
            // MaxCredits is expected to equal the 50 credits granted with the plan.
            Assert.Equal((AuthType.Professional, 50, 50), (paid.Type, paid.Credits, paid.MaxCredits));
        }

        [Fact]
        public void AccountForms_AreCheckedBeforeAnyAccountRequest()
        {
            var auth = NewAuth();
            var email = NewEmail();

            Assert.Equal("请输入有效的邮箱地址", auth.LoginSync("not-an-email", PASSWORD).message);
            Assert.Equal("密码长度至少为8位", auth.LoginSync(email, "short1").message);
            Assert.Equal("请输入有效的邮箱地址", auth.SendCodeSync("a@b", "register").message);
            Assert.StartsWith("请使用常用公用邮箱", auth.RegisterSync("me@example.com", PASSWORD, "123456").message);
            Assert.Equal("请输入6位验证码", auth.RegisterSync(email, PASSWORD, "12345").message);
            Assert.Equal("密码至少8位，需包含字母和数字", auth.RegisterSync(email, "onlyletters", "123456").message);
            Assert.Equal("密码至少8位，需包含字母和数字", auth.ResetPasswordSync(email, "12345678", "123456").message);
            // A form that fails validation sends no request, so no register code was ever issued
            // for this address.
            Assert.Null(Code(email, "register"));
        }

        [Fact]
        public void PostSync_SignedWithAnotherSecretIsRefused()
        {
            var client = new APIClient(Config.SERVER_URL);
            client.SetSignSecret("not-the-server-secret");

            // The server checks the request signature, so a different secret is refused as 401
            // UNAUTHORIZED.
            var ex = Assert.Throws<AppException>(() => client.PostSync("/api/v1/auth/challenge", new DeviceIdRequest { deviceId = "x" }));

            Assert.Equal(("UNAUTHORIZED", 401), (ex.ErrorCode, ex.StatusCode));
        }

        [Fact]
        public void UserWithoutToken_EndsAtTrialRefusal()
        {
            var auth = NewAuth();
            var image = TestEnvironment.Png(Path.Combine(TestEnvironment.Root, "trial.png"), 10, 10);

            var result = auth.GetAuthSync(null);

            Assert.Equal((false, true, "试用额度已用完"), (result.Valid, result.NeedsLogin, result.Message));
            // Without a token, analysis stops at the same trial message that GetAuth reports.
            var ex = Assert.Throws<Exception>(() => new AIService(auth, Config.SERVER_URL).AnalyzeSync(image));
            Assert.Equal("试用额度已用完", ex.Message);
        }

        [Fact]
        public void Analyze_FreeAccountHasInsufficientCredits()
        {
            var (auth, _) = SignedUp();
            var image = TestEnvironment.Png(Path.Combine(TestEnvironment.Root, "free.png"), 10, 10);

            var ex = Assert.Throws<AppException>(() => new AIService(auth, Config.SERVER_URL).AnalyzeUnitySync(image));

            Assert.Equal(("INSUFFICIENT_CREDITS", 403), (ex.ErrorCode, ex.StatusCode));
        }

        [Fact]
        public void Analyze_ImageOverOneMegabyteIsRefusedBeforeUpload()
        {
            var (auth, email) = SignedUp();
            TestEnvironment.Server.SetPlan(email, "starter", 5);
            // A padding of 1048576 bytes pushes the file past 1 MB, so the size check runs before
            // anything is uploaded.
            var image = TestEnvironment.Png(Path.Combine(TestEnvironment.Root, "big.png"), 10, 10, padding: 1048576);

            var ex = Assert.Throws<Exception>(() => new AIService(auth, Config.SERVER_URL).AnalyzeSync(image));

            Assert.StartsWith("图片大小超过限制", ex.Message);
            // After clearing the cache, the credits are still 5, which shows the refused upload
            // was not charged.
            auth.ClearAuthCache();
            Assert.Equal(5, auth.GetAuthSync(auth.Token).Credits);
        }

        [Theory]
        [InlineData(401, "UNAUTHORIZED")]
        [InlineData(403, "INSUFFICIENT_CREDITS")]
        [InlineData(429, "RATE_LIMITED")]
        [InlineData(502, "SERVER_OFFLINE")]
        [InlineData(404, "HTTP_ERROR")]
        public void ErrorStatus_WithoutCodeInBody_GetsFallbackCode(int status, string code)
        {
            // The listener answers one request with only a status code and an empty body.
            // APIClient must then derive the error code from the status alone; 404 has no specific
            // mapping and gives HTTP_ERROR.
            var url = StubServer.FreeLoopbackUrl();
            using var listener = new HttpListener();
            listener.Prefixes.Add(url);
            listener.Start();
            Task.Run(() =>
            {
                var context = listener.GetContext();
                context.Response.StatusCode = status;
                context.Response.Close();
            });

            var ex = Assert.Throws<AppException>(() => new APIClient(url).GetSync("/api/v1/health"));

            Assert.Equal((code, status), (ex.ErrorCode, ex.StatusCode));
        }
    }
}
