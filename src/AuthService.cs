/*
 * Manages sign-in state for the editor tool: it owns the single APIClient that other services
 * share, keeps the token in memory and in EditorPrefs, and decides whether the user may make
 * requests. PreInitialize must run first because it sets the device info and creates the client
 * that every other method uses; InitializeSync then fetches a request-signing secret once and
 * retries on later calls until one arrives. GetAuthSync prefers a cached result younger than five
 * minutes, then a subscription lookup when a token is held, and otherwise the device's trial
 * allowance. Login, register, send-code and reset-password validate input locally before posting
 * and report errors as result objects rather than exceptions.
 */
using System;
using UnityEditor;
using UnityEngine;

namespace AlraVan
{
    /// <summary>
    /// 授权服务
    /// </summary>
    public class AuthService
    {
        private string _serverUrl;

        // 缓存的 Token（避免多次调用 EditorPrefs）
        private string _cachedToken;

        // 认证状态管理
        internal const string KEY_TOKEN = "alravan_token";
        /// <summary>
        /// Both keys name EditorPrefs entries; within this class KEY_USER_INFO is only ever
        /// deleted, at logout.
        /// </summary>
        internal const string KEY_USER_INFO = "alravan_user_info";
        /// <summary>
        /// Set only after a non-empty signing secret arrives; any failure leaves it false so the
        /// next InitializeSync call tries again, and logout does not reset it.
        /// </summary>
        private bool _initialized = false;

        // 试用状态
        private bool _trialExhausted = false;

        // 硬件变动状态
        private bool _hardwareChanged = false;

        // 缓存的授权结果
        private DateTime _lastAuthCheck = DateTime.MinValue;
        /// <summary>
        /// GetAuthSync reuses this only while it is non-null and _lastAuthCheck is under five
        /// minutes old; ClearAuthCache and LogoutSync reset both fields.
        /// </summary>
        private AuthResult _cachedAuth = null;

        /// <summary>
        /// API 客户端（所有 AI 服务必须使用同一个客户端以保证 Token 一致）
        /// </summary>
        public APIClient ApiClient { get; private set; }

        /// <summary>
        /// 设备信息
        /// </summary>
        public DeviceInfo DeviceInfo { get; private set; }

        /// <summary>
        /// 设备指纹结果
        /// </summary>
        public DeviceFingerprintResult DeviceFingerprintResult { get; private set; }

        /// <summary>
        /// 当前登录的用户名
        /// </summary>
        public string Username { get; private set; }

        /// <summary>
        /// 获取缓存的 Token
        /// </summary>
        public string Token => _cachedToken;

        public AuthService(string serverUrl = null)
        {
            _serverUrl = serverUrl ?? "http://203.0.113.10:3000";
        }

        /// <summary>
        /// 预初始化 - 设置设备指纹和设备信息
        /// </summary>
        public void PreInitialize(DeviceFingerprintResult deviceResult, DeviceInfo deviceInfo, string savedToken, string savedUsername)
        {
            DeviceFingerprintResult = deviceResult;
            // Both flags are read from the fingerprint result here and nowhere else in this class,
            // so they stay fixed for the service's lifetime.
            _trialExhausted = deviceResult.TrialExhausted;
            _hardwareChanged = deviceResult.HasChanged;
            DeviceInfo = deviceInfo;
            Username = savedUsername;
            _cachedToken = savedToken;

            // 预创建 ApiClient，供所有服务共享（保证 Token 一致）
            ApiClient = new APIClient(_serverUrl, Config.REQUEST_TIMEOUT * 1000);
            ApiClient.SetDeviceId(deviceInfo.deviceId);
            ApiClient.SetDeviceInfo(deviceInfo);

            // With no saved token the client stays without one until UpdateToken or a successful
            // refresh sets it.
            if (!string.IsNullOrEmpty(savedToken))
            {
                ApiClient.SetToken(savedToken);
            }
        }

        /// <summary>
        /// 更新 Token
        /// </summary>
        public void UpdateToken(string newToken)
        {
            // Updates EditorPrefs, the in-memory copy and the shared client together, then clears
            // the cached authorization so the next GetAuthSync queries the server with the new
            // token.
            EditorPrefs.SetString(KEY_TOKEN, newToken);
            _cachedToken = newToken;
            ApiClient?.SetToken(newToken);
            ClearAuthCache();
        }

        /// <summary>
        /// 更新用户名
        /// </summary>
        public void UpdateUsername(string username)
        {
            Username = username;
        }

        /// <summary>
        /// 同步初始化 - 获取签名密钥（成功后不再重复获取）
        /// </summary>
        public void InitializeSync()
        {
            if (_initialized) return;

            try
            {
                // DeviceInfo must already be set by PreInitialize, since its device id is sent
                // with this request.
                string secret = RequestSigner.FetchSignSecretSync(_serverUrl, DeviceInfo.deviceId, 5000);
                if (!string.IsNullOrEmpty(secret))
                {
                    ApiClient.SetSignSecret(secret);
                    _initialized = true;
                    System.Console.WriteLine("[AuthService] 签名密钥获取成功");
                }
                else
                {
                    System.Console.WriteLine("[AuthService] 警告: 服务器未返回签名密钥，请求将缺少签名");
                }
            }
            catch (Exception ex)
            {
                // Errors are only logged; callers carry on, and the fetch is retried the next time
                // a public method calls InitializeSync.
                System.Console.WriteLine($"[AuthService] 获取签名密钥失败: {ex.Message}");
            }
        }

        /// <summary>
        /// 检查服务器状态
        /// </summary>
        public ServerStatusResult CheckServerStatusSync()
        {
            try
            {
                var response = ApiClient.GetSync("/api/v1/health", false);
                var health = JsonUtility.FromJson<HealthResponse>(response);

                // Online only when the body parses, reports success and has status exactly
                // "healthy"; a missing version shows as "unknown".
                return new ServerStatusResult
                {
                    online = health != null && health.success && health.status == "healthy",
                    version = health?.version ?? "unknown"
                };
            }
            catch (Exception ex)
            {
                System.Console.WriteLine($"[AuthService] 服务器状态检查失败: {ex.Message}");
                // Any exception is reported as offline with its message instead of being thrown.
                return new ServerStatusResult
                {
                    online = false,
                    error = ex.Message
                };
            }
        }

        /// <summary>
        /// 清除授权缓存
        /// </summary>
        public void ClearAuthCache()
        {
            _cachedAuth = null;
            _lastAuthCheck = DateTime.MinValue;
        }

        /// <summary>
        /// 获取授权状态（优先缓存）
        /// </summary>
        public AuthResult GetAuthSync(string savedToken)
        {
            // Runs the one-time secret fetch first, so a secret obtained there is on the client
            // before the requests below.
            InitializeSync();

            // 如果缓存的授权状态5分钟内，直接返回
            if (_cachedAuth != null)
            {
                var timeSinceLastCheck = DateTime.Now.Subtract(_lastAuthCheck);
                // The window is strict: a result checked 299 seconds ago is returned unchanged,
                // one checked 300 seconds ago is fetched again. The cache ignores savedToken, so a
                // different token passed inside the window gets the old answer.
                if (timeSinceLastCheck.TotalMinutes < 5)
                {
                    return _cachedAuth;
                }
            }

            // 如果有 token，尝试获取订阅信息
            if (!string.IsNullOrEmpty(savedToken))
            {
                // savedToken only decides whether the lookup is tried; it is not passed to the
                // request.
                var subInfo = GetSubscriptionSync();
                if (subInfo != null && subInfo.success)
                {
                    // Any successful lookup gives Valid true regardless of plan or credits; Email
                    // comes from the in-memory username, not from the response.
                    var authResult = new AuthResult
                    {
                        Type = ParsePlanToAuthType(subInfo.plan),
                        Valid = true,
                        Plan = subInfo.plan,
                        Credits = subInfo.credits,
                        MaxCredits = subInfo.maxCredits,
                        ExpiresAt = subInfo.expiresAt,
                        Email = Username
                    };
                    _cachedAuth = authResult;
                    _lastAuthCheck = DateTime.Now;
                    return authResult;
                }
            }

            // 硬件变动且试用耗尽：返回失败
            if (_hardwareChanged && _trialExhausted)
            {
                // This denial is not cached, unlike the subscription and trial outcomes, so it is
                // re-evaluated on every call.
                System.Console.WriteLine("[AuthService.GetAuthSync] 硬件变动 + 试用耗尽，返回失败");
                return new AuthResult
                {
                    Valid = false,
                    Type = AuthType.Trial,
                    Message = "检测到硬件变动，试用额度已用尽",
                    NeedsLogin = true
                };
            }

            // 无订阅，使用原有的试用授权逻辑
            var trialResult = GetTrialAuthSync();
            // Trial results are cached whether valid or not, so a failed or network-error result
            // is reused for up to five minutes unless ClearAuthCache runs.
            _cachedAuth = trialResult;
            _lastAuthCheck = DateTime.Now;
            return trialResult;
        }

        private SubscriptionResponse GetSubscriptionSync()
        {
            try
            {
                var response = ApiClient.GetSync("/api/v1/auth/subscription", true);
                return JsonUtility.FromJson<SubscriptionResponse>(response);
            }
            catch (Exception ex)
            {
                System.Console.WriteLine($"[AuthService] 获取订阅信息失败: {ex.Message}");
                // Returning null on any error sends GetAuthSync on to the hardware and trial
                // checks instead of failing.
                return null;
            }
        }

        private AuthResult GetTrialAuthSync()
        {
            // A locally known exhausted trial is answered without contacting the server.
            if (_trialExhausted)
            {
                return new AuthResult
                {
                    Valid = false,
                    Type = AuthType.Trial,
                    Message = "试用额度已用尽",
                    NeedsLogin = true
                };
            }

            try
            {
                var challengeBody = new DeviceIdRequest { deviceId = DeviceInfo.deviceId };
                var challengeResponseJson = ApiClient.PostSync("/api/v1/auth/challenge", challengeBody);
                var challengeResponse = JsonUtility.FromJson<ChallengeResponse>(challengeResponseJson);

                if (challengeResponse == null || !challengeResponse.success || string.IsNullOrEmpty(challengeResponse.challenge))
                {
                    throw new Exception("获取 challenge 失败");
                }

                // Signed with the trial-check signer, not the challenge signer used for analysis
                // requests, and sent in the X-Trial-Check-Sig header.
                var signature = DeviceFingerprint.SignTrialCheck(challengeResponse.challenge, DeviceInfo.deviceId);
                var body = new DeviceIdRequest { deviceId = DeviceInfo.deviceId };
                var trialResponse = ApiClient.PostWithHeaderSync("/api/v1/trial/check", body, "X-Trial-Check-Sig", signature);
                var trialResult = JsonUtility.FromJson<TrialCheckResult>(trialResponse);

                // Credits and RemainingTrials both carry the server's remaining count and
                // MaxCredits is fixed at 3; e.g. remaining 2 gives a valid result whose message
                // ends "剩余 2 次".
                return new AuthResult
                {
                    Valid = trialResult.allowed,
                    Type = AuthType.Trial,
                    Credits = trialResult.remaining,
                    MaxCredits = 3,
                    RemainingTrials = trialResult.remaining,
                    Message = trialResult.allowed ? $"试用授权成功，剩余 {trialResult.remaining} 次" : "试用额度已用完",
                    NeedsLogin = !trialResult.allowed
                };
            }
            catch (Exception ex)
            {
                System.Console.WriteLine($"[AuthService] 获取试用授权失败: {ex.Message}");
                // A failed challenge, check request or parse ends here with Valid false;
                // NeedsLogin is not set, unlike the exhausted cases.
                return new AuthResult
                {
                    Valid = false,
                    Type = AuthType.Trial,
                    Message = "授权请求失败: " + ex.Message
                };
            }
        }

        /// <summary>
        /// 用户登录（用户名+密码）
        /// </summary>
        public LoginResult LoginSync(string username, string password)
        {
            InitializeSync();

            // 前端校验：邮箱格式
            if (string.IsNullOrEmpty(username) || !IsValidEmail(username))
            {
                return new LoginResult { success = false, message = "请输入有效的邮箱地址" };
            }

            // 前端校验：密码格式
            if (string.IsNullOrEmpty(password) || password.Length < 8)
            {
                // Login checks only length; the letter-and-digit rule of IsValidPassword applies
                // to registration and reset.
                return new LoginResult { success = false, message = "密码长度至少为8位" };
            }

            try
            {
                var requestBody = new LoginRequest
                {
                    email = username,
                    password = password,
                    deviceInfo = DeviceInfo
                };

                var response = ApiClient.PostSync("/api/v1/auth/login", requestBody);
                var result = JsonUtility.FromJson<LoginResult>(response);

                // Only Username changes on success; this method does not call UpdateToken or write
                // EditorPrefs.
                if (result.success)
                {
                    Username = username;
                }
                return result;
            }
            catch (Exception ex)
            {
                return new LoginResult { success = false, message = ex.Message };
            }
        }

        public RegisterResult RegisterSync(string email, string password, string verificationCode)
        {
            // Checks below run after the secret fetch and before any request, in this order: email
            // format, domain allow-list, code length, password strength; the first failure is
            // returned.
            InitializeSync();

            // 前端校验：邮箱格式
            if (string.IsNullOrEmpty(email) || !IsValidEmail(email))
            {
                return new RegisterResult { success = false, message = "请输入有效的邮箱地址" };
            }

            // 前端校验：公用邮箱域名
            if (!IsValidEmailDomain(email))
            {
                return new RegisterResult { success = false, message = "请使用常用公用邮箱（QQ、163、126、Gmail、Outlook等）" };
            }

            // 前端校验：验证码
            if (string.IsNullOrEmpty(verificationCode) || verificationCode.Length != 6)
            {
                // Only length is checked, so any six characters, digits or not, pass.
                return new RegisterResult { success = false, message = "请输入6位验证码" };
            }

            // 前端校验：密码格式
            if (!IsValidPassword(password))
            {
                return new RegisterResult { success = false, message = "密码至少8位，需包含字母和数字" };
            }

            try
            {
                var requestBody = new RegisterRequest
                {
                    email = email,
                    password = password,
                    verificationCode = verificationCode,
                    deviceInfo = DeviceInfo
                };

                var response = ApiClient.PostSync("/api/v1/auth/register", requestBody);
                var result = JsonUtility.FromJson<RegisterResult>(response);

                if (result.success)
                {
                    Username = email; // 用邮箱作为用户名
                }
                return result;
            }
            catch (Exception ex)
            {
                return new RegisterResult { success = false, message = ex.Message };
            }
        }

        /// <summary>
        /// type defaults to "register" and is sent as given; only the email format is validated
        /// locally.
        /// </summary>
        public SendCodeResult SendCodeSync(string email, string type = "register")
        {
            InitializeSync();

            // 前端校验：邮箱格式
            if (string.IsNullOrEmpty(email) || !IsValidEmail(email))
            {
                return new SendCodeResult { success = false, message = "请输入有效的邮箱地址" };
            }

            try
            {
                var requestBody = new SendCodeRequest
                {
                    email = email,
                    type = type
                };

                var response = ApiClient.PostSync("/api/v1/auth/send-code", requestBody);
                return JsonUtility.FromJson<SendCodeResult>(response);
            }
            catch (Exception ex)
            {
                return new SendCodeResult { success = false, message = ex.Message };
            }
        }

        public ResetPasswordResult ResetPasswordSync(string email, string newPassword, string verificationCode)
        {
            InitializeSync();

            // 前端校验：邮箱格式
            if (string.IsNullOrEmpty(email) || !IsValidEmail(email))
            {
                return new ResetPasswordResult { success = false, message = "请输入有效的邮箱地址" };
            }

            // 前端校验：验证码
            if (string.IsNullOrEmpty(verificationCode) || verificationCode.Length != 6)
            {
                return new ResetPasswordResult { success = false, message = "请输入6位验证码" };
            }

            // 前端校验：新密码格式
            if (!IsValidPassword(newPassword))
            {
                return new ResetPasswordResult { success = false, message = "密码至少8位，需包含字母和数字" };
            }

            try
            {
                // Unlike login and registration, this request carries no device info, and the
                // domain allow-list is not applied.
                var requestBody = new ResetPasswordRequest
                {
                    email = email,
                    newPassword = newPassword,
                    verificationCode = verificationCode
                };

                var response = ApiClient.PostSync("/api/v1/auth/reset-password", requestBody);
                return JsonUtility.FromJson<ResetPasswordResult>(response);
            }
            catch (Exception ex)
            {
                return new ResetPasswordResult { success = false, message = ex.Message };
            }
        }

        /// <summary>
        /// 验证邮箱格式
        /// </summary>
        private bool IsValidEmail(string email)
        {
            if (string.IsNullOrEmpty(email))
                return false;
            
            var pattern = @"^[^\s@]+@[^\s@]+\.[^\s@]+$";
            return System.Text.RegularExpressions.Regex.IsMatch(email, pattern);
        }

        /// <summary>
        /// 验证公用邮箱域名
        /// </summary>
        private bool IsValidEmailDomain(string email)
        {
            if (string.IsNullOrEmpty(email))
                return false;

            // Exact matches against this fixed list of 17 domains; subdomains and any other host
            // are rejected.
            var publicDomains = new[] 
            { 
                "qq.com", "163.com", "126.com", "gmail.com", "outlook.com", 
                "hotmail.com", "139.com", "sina.com", "sina.cn", "189.cn",
                "foxmail.com", "icloud.com", "yeah.net", "live.com", "msn.com",
                "yahoo.com", "yahoo.cn"
            };

            var atIndex = email.IndexOf('@');
            if (atIndex < 0 || atIndex >= email.Length - 1)
                return false;

            var domain = email.Substring(atIndex + 1).ToLower();
            foreach (var publicDomain in publicDomains)
            {
                if (domain == publicDomain)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// 验证密码格式（至少8位，包含字母和数字）
        /// </summary>
        private bool IsValidPassword(string password)
        {
            if (string.IsNullOrEmpty(password) || password.Length < 8)
                return false;

            bool hasLetter = false;
            bool hasDigit = false;

            // char.IsLetter also counts non-Latin letters; "abcdefg1" passes, while "12345678" and
            // "abcdefgh" fail.
            foreach (var c in password)
            {
                if (char.IsLetter(c))
                    hasLetter = true;
                if (char.IsDigit(c))
                    hasDigit = true;
            }

            return hasLetter && hasDigit;
        }

        /// <summary>
        /// 退出登录
        /// </summary>
        public void LogoutSync()
        {
            // Clears stored and in-memory login state and the client token but keeps the signing
            // secret and the fingerprint-based trial flags, so InitializeSync is not repeated.
            EditorPrefs.DeleteKey(KEY_TOKEN);
            EditorPrefs.DeleteKey(KEY_USER_INFO);
            _cachedAuth = null;
            _cachedToken = null;
            _lastAuthCheck = DateTime.MinValue;
            Username = null;
            ApiClient?.SetToken(null);
            System.Console.WriteLine("[AuthService] 已退出登录");
        }

        /// <summary>
        /// Token 刷新
        /// </summary>
        public string TryRefreshTokenSync()
        {
            try
            {
                var response = ApiClient.PostEmptySync("/api/v1/auth/refresh");
                var result = JsonUtility.FromJson<RefreshTokenResult>(response);
                // The new token replaces only the in-memory copy and the client's; unlike
                // UpdateToken, EditorPrefs and the authorization cache are left alone. Null is
                // returned on any failure.
                if (result != null && result.success && !string.IsNullOrEmpty(result.token))
                {
                    _cachedToken = result.token;
                    ApiClient?.SetToken(result.token);
                    System.Console.WriteLine("[AuthService] Token刷新成功");
                    return result.token;
                }
            }
            catch (Exception ex)
            {
                System.Console.WriteLine($"[AuthService] Token刷新失败: {ex.Message}");
            }
            return null;
        }

        /// <summary>
        /// 将订阅计划转换为授权类型
        /// </summary>
        private AuthType ParsePlanToAuthType(string plan)
        {
            // Matching ignores case through ToLower; "Professional" maps to Professional, while
            // null or an unknown value such as "pro" maps to Free.
            switch (plan?.ToLower())
            {
                case "trial":
                    return AuthType.Trial;
                case "free":
                    return AuthType.Free;
                case "starter":
                    return AuthType.Starter;
                case "professional":
                    return AuthType.Professional;
                case "enterprise":
                    return AuthType.Enterprise;
                default:
                    return AuthType.Free;
            }
        }
    }
}
