// 服务器替身（stand-in for the generator server）：不是重建的服务器。
// AI 分析只按请求算出一个简单结构；登录注册、计费与试用授权都是简单替身：
// 试用授权（/api/v1/trial/check）总是拒绝；计费默认未付费（free、0 点），
// 只有测试在进程内调用 SetPlan 才能改变，任何路由、参数或设置都不能。
// 验证码不发邮件，而是打印在本程序的控制台上。
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;

namespace AlraVan.ServerStub
{
    /// <summary>
    /// 监听回环地址的服务器替身，可作为程序运行，也可由测试在进程内托管
    /// </summary>
    public class StubServer : IDisposable
    {
        public const string VERSION = "1.0.0-stub";

        private class Account
        {
            public int Id;
            public string Email;
            public string PasswordHash;
            public string Plan = "free";
            public int Credits;
            public int MaxCredits;
        }

        private readonly HttpListener _listener = new HttpListener();
        private readonly object _lock = new object();
        private readonly Dictionary<string, Account> _accounts = new Dictionary<string, Account>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, Account> _tokens = new Dictionary<string, Account>();
        private readonly Dictionary<string, string> _codes = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private readonly string _signSecret = RandomHex(32);

        /// <summary>
        /// 监听地址，如 http://127.0.0.1:3000/
        /// </summary>
        public string Url { get; }

        public StubServer(string url)
        {
            Url = url.EndsWith("/") ? url : url + "/";
            _listener.Prefixes.Add(Url);
        }

        /// <summary>
        /// 在 127.0.0.1 的空闲端口上启动
        /// </summary>
        public static StubServer StartOnFreePort()
        {
            var server = new StubServer(FreeLoopbackUrl());
            server.Start();
            return server;
        }

        /// <summary>
        /// 127.0.0.1 上一个空闲端口的地址
        /// </summary>
        public static string FreeLoopbackUrl()
        {
            var probe = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return $"http://127.0.0.1:{port}/";
        }

        public void Start()
        {
            _listener.Start();
            Task.Run(Loop);
        }

        public void Dispose() => _listener.Close();

        /// <summary>
        /// 计费替身：只供测试在进程内为账号设置套餐与点数
        /// </summary>
        public void SetPlan(string email, string plan, int credits)
        {
            lock (_lock)
            {
                var account = _accounts[email];
                account.Plan = plan;
                account.Credits = credits;
                account.MaxCredits = credits;
            }
        }

        /// <summary>
        /// 最近一次发给该邮箱的验证码（代替邮件，供进程内的测试读取）
        /// </summary>
        public string LastCode(string email, string type)
        {
            lock (_lock) return _codes.TryGetValue(type + ":" + email, out var code) ? code : null;
        }

        public static void Main(string[] args)
        {
            using var server = new StubServer(args.Length > 0 ? args[0] : "http://127.0.0.1:3000/");
            server.Start();
            Console.WriteLine($"[ServerStub] 服务器替身已启动: {server.Url}");
            Thread.Sleep(Timeout.Infinite);
        }

        private async Task Loop()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try { context = await _listener.GetContextAsync(); }
                catch (Exception) { return; }

                try { Handle(context); }
                catch (Exception ex) { Console.Error.WriteLine("[ServerStub] " + ex); }
            }
        }

        private void Handle(HttpListenerContext context)
        {
            var request = context.Request;
            string body = new StreamReader(request.InputStream, Encoding.UTF8).ReadToEnd();
            (int status, object answer) result;
            lock (_lock) result = Route(request, body);

            var bytes = Encoding.UTF8.GetBytes(JsonSerializer.Serialize(result.answer));
            var response = context.Response;
            response.StatusCode = result.status;
            response.ContentType = "application/json";
            response.Headers["X-Server-Time"] = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds().ToString();
            response.OutputStream.Write(bytes, 0, bytes.Length);
            response.Close();
        }

        private (int, object) Route(HttpListenerRequest request, string body)
        {
            if (request.HttpMethod == "POST" && request.Headers["X-Signature"] != null && !SignatureValid(request, body))
                return Error(401, "UNAUTHORIZED", "请求签名无效");

            JsonNode json;
            try { json = string.IsNullOrWhiteSpace(body) ? new JsonObject() : JsonNode.Parse(body); }
            catch (JsonException) { return Error(400, "INVALID_REQUEST", "请求体不是有效的 JSON"); }

            switch (request.HttpMethod + " " + request.Url.AbsolutePath)
            {
                case "POST /api/v1/auth/config":
                    return (200, new { success = true, data = new { apiContext = Encode(_signSecret), secureMode = true, apiVersion = "v1", timestamp = Now() } });
                case "GET /api/v1/health":
                    return (200, new { success = true, status = "healthy", version = VERSION, timestamp = DateTime.UtcNow.ToString("O") });
                case "POST /api/v1/auth/challenge":
                    return (200, new { success = true, challenge = RandomHex(16), expiresIn = 300 });
                case "POST /api/v1/trial/check":
                    return (200, new { allowed = false, remaining = 0, needsLogin = true, isNew = false, hardwareMismatch = false, message = "试用额度已用尽，请登录" });
                case "POST /api/v1/auth/send-code":
                    return SendCode(Str(json, "email"), Str(json, "type"));
                case "POST /api/v1/auth/register":
                    return Register(Str(json, "email"), Str(json, "password"), Str(json, "verificationCode"));
                case "POST /api/v1/auth/login":
                    return Login(Str(json, "email"), Str(json, "password"));
                case "POST /api/v1/auth/reset-password":
                    return ResetPassword(Str(json, "email"), Str(json, "newPassword"), Str(json, "verificationCode"));
                case "POST /api/v1/auth/refresh":
                    var refreshed = BearerAccount(request);
                    return refreshed == null ? Error(401, "UNAUTHORIZED", "登录已失效") : (200, new { success = true, token = IssueToken(refreshed), user = UserInfo(refreshed) });
                case "GET /api/v1/auth/subscription":
                    var subscriber = BearerAccount(request);
                    return subscriber == null
                        ? Error(401, "UNAUTHORIZED", "登录已失效")
                        : (200, new { success = true, plan = subscriber.Plan, credits = subscriber.Credits, planCredits = subscriber.Credits, addonCredits = 0, maxCredits = subscriber.MaxCredits });
                case "POST /api/v1/analyze":
                    return Analyze(request, json, false, body.Length);
                case "POST /api/v1/analyze-unity":
                    return Analyze(request, json, true, body.Length);
                default:
                    return Error(404, "NOT_FOUND", "接口不存在");
            }
        }

        private (int, object) SendCode(string email, string type)
        {
            if (string.IsNullOrEmpty(email) || (type != "register" && type != "reset"))
                return Error(400, "INVALID_REQUEST", "邮箱或验证码类型无效");

            var code = RandomNumberGenerator.GetInt32(0, 1000000).ToString("D6");
            _codes[type + ":" + email] = code;
            Console.WriteLine($"[ServerStub] 验证码（代替邮件）{email} {type}: {code}");
            return (200, new { success = true, message = "验证码已发送", cooldownSeconds = 60 });
        }

        private bool TakeCode(string email, string type, string code)
        {
            var key = type + ":" + email;
            if (string.IsNullOrEmpty(code) || !_codes.TryGetValue(key, out var expected) || expected != code)
                return false;
            _codes.Remove(key);
            return true;
        }

        private (int, object) Register(string email, string password, string code)
        {
            if (string.IsNullOrEmpty(email) || string.IsNullOrEmpty(password))
                return Error(400, "INVALID_REQUEST", "邮箱和密码不能为空");
            if (_accounts.ContainsKey(email))
                return Error(409, "EMAIL_EXISTS", "该邮箱已注册");
            if (!TakeCode(email, "register", code))
                return Error(400, "INVALID_CODE", "验证码错误或已过期");

            var account = new Account { Id = _accounts.Count + 1, Email = email, PasswordHash = Hash(password) };
            _accounts[email] = account;
            return (200, new { success = true, message = "注册成功", token = IssueToken(account), user = UserInfo(account) });
        }

        private (int, object) Login(string email, string password)
        {
            if (string.IsNullOrEmpty(email) || !_accounts.TryGetValue(email, out var account) || account.PasswordHash != Hash(password ?? ""))
                return Error(401, "UNAUTHORIZED", "邮箱或密码错误");
            return (200, new { success = true, token = IssueToken(account), user = UserInfo(account) });
        }

        private (int, object) ResetPassword(string email, string newPassword, string code)
        {
            if (string.IsNullOrEmpty(email) || !_accounts.TryGetValue(email, out var account))
                return Error(404, "USER_NOT_FOUND", "该邮箱未注册");
            if (string.IsNullOrEmpty(newPassword) || !TakeCode(email, "reset", code))
                return Error(400, "INVALID_CODE", "验证码错误或已过期");
            account.PasswordHash = Hash(newPassword);
            return (200, new { success = true, message = "密码已重置" });
        }

        /// <summary>
        /// AI 替身：根据 PNG 头确定根节点尺寸，每张切图一个节点，从左到右排开
        /// </summary>
        private (int, object) Analyze(HttpListenerRequest request, JsonNode json, bool unity, int bodyLength)
        {
            var account = BearerAccount(request);
            if (account == null)
                return request.Headers["X-Challenge-Response"] != null
                    ? Error(403, "TRIAL_EXHAUSTED", "试用额度已用尽，请登录")
                    : Error(401, "UNAUTHORIZED", "请先登录");
            if (account.Credits <= 0)
                return Error(403, "INSUFFICIENT_CREDITS", "点数不足，请充值");

            byte[] image;
            try { image = Convert.FromBase64String(Str(json, "image") ?? ""); }
            catch (FormatException) { image = new byte[0]; }
            if (image.Length < 24 || image[0] != 0x89 || image[1] != 0x50 || image[2] != 0x4E || image[3] != 0x47)
                return Error(400, "INVALID_IMAGE", "设计图不是有效的 PNG");

            int width = BinaryPrimitives.ReadInt32BigEndian(image.AsSpan(16));
            int height = BinaryPrimitives.ReadInt32BigEndian(image.AsSpan(20));
            var textures = Textures(json, "dedicatedTextures").Concat(Textures(json, "commonTextures")).ToList();
            account.Credits--;

            var nodes = new List<object>();
            float left = -width / 2f;
            foreach (var (path, w, h) in textures)
            {
                string name = Path.GetFileNameWithoutExtension(path);
                float x = left + w / 2f;
                left += w;
                nodes.Add(unity
                    ? new { name, rectTransform = new { x, y = 0, width = w, height = h }, components = new[] { new { type = "Image", props = new { sprite = path } } } }
                    : new { type = "Sprite", name, props = new { x, y = 0, width = w, height = h, spriteFrame = path } });
            }

            var usage = new { tokens = bodyLength / 4, credits = 1, processingTime = 0 };
            object data = unity
                ? new
                {
                    prefab = new
                    {
                        name = "Root",
                        rectTransform = new { width, height },
                        components = new object[]
                        {
                            new { type = "Canvas" },
                            new { type = "CanvasScaler", props = new { referenceResolution = new { x = width, y = height } } },
                            new { type = "GraphicRaycaster" }
                        },
                        children = nodes
                    },
                    usage,
                    credits = account.Credits
                }
                : new
                {
                    uui = new { version = "1.0", root = new { type = "Canvas", name = "Root", props = new { x = 0, y = 0, width, height }, children = nodes } },
                    usage,
                    credits = account.Credits
                };
            return (200, new { success = true, data });
        }

        private static IEnumerable<(string path, int width, int height)> Textures(JsonNode json, string field) =>
            (json?[field] as JsonArray ?? new JsonArray())
                .Where(t => t != null)
                .Select(t => (Str(t, "path"), t["width"]?.GetValue<int>() ?? 0, t["height"]?.GetValue<int>() ?? 0));

        /// <summary>
        /// 校验 RequestSigner 的签名：HMAC-SHA256(secret, "timestamp:nonce:body")
        /// </summary>
        private bool SignatureValid(HttpListenerRequest request, string body)
        {
            string input = $"{request.Headers["X-Timestamp"]}:{request.Headers["X-Nonce"]}:{(string.IsNullOrEmpty(body) ? "{}" : body)}";
            var expected = Convert.ToHexString(HMACSHA256.HashData(Encoding.UTF8.GetBytes(_signSecret), Encoding.UTF8.GetBytes(input))).ToLowerInvariant();
            return CryptographicOperations.FixedTimeEquals(Encoding.UTF8.GetBytes(expected), Encoding.UTF8.GetBytes(request.Headers["X-Signature"]));
        }

        /// <summary>
        /// 签名密钥的传输编码（RequestSigner.Deobfuscate 读取的协议编码）：Base64 后每个字符加 3，再反转
        /// </summary>
        private static string Encode(string secret)
        {
            var chars = Convert.ToBase64String(Encoding.UTF8.GetBytes(secret)).Select(c => (char)(c + 3)).ToArray();
            Array.Reverse(chars);
            return new string(chars);
        }

        private Account BearerAccount(HttpListenerRequest request)
        {
            var header = request.Headers["Authorization"];
            if (header == null || !header.StartsWith("Bearer ")) return null;
            return _tokens.TryGetValue(header.Substring(7), out var account) ? account : null;
        }

        private string IssueToken(Account account)
        {
            var token = RandomHex(24);
            _tokens[token] = account;
            return token;
        }

        private static object UserInfo(Account account) => new
        {
            id = account.Id,
            email = account.Email,
            plan = account.Plan,
            credits = account.Credits,
            planCredits = account.Credits,
            addonCredits = 0,
            maxCredits = account.MaxCredits
        };

        private static (int, object) Error(int status, string code, string message) =>
            (status, new { success = false, error = code, message });

        private static string Str(JsonNode json, string name) =>
            json?[name] is JsonValue value && value.TryGetValue(out string text) ? text : null;

        private static string Hash(string text) => Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(text)));

        private static string RandomHex(int bytes) => Convert.ToHexString(RandomNumberGenerator.GetBytes(bytes)).ToLowerInvariant();

        private static long Now() => DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
    }
}
