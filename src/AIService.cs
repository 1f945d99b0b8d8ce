/*
 * Sends a local image and its texture lists to the analysis server and returns the parsed result,
 * using the HTTP client and authorization state of an AuthService. Both public methods run the
 * same steps in order: take the shared client, check authorization, reject oversized images,
 * Base64-encode the image, map the texture lists, add a signed challenge header for trial or
 * token-less callers, then post. AnalyzeSync parses with JsonUtility and turns the returned UUI
 * tree into a local structure with a node count. AnalyzeUnitySync parses with Newtonsoft.Json and
 * returns the server's data object unchanged. Failures surface as exceptions carrying the server
 * message or a fallback text.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Newtonsoft.Json;

namespace AlraVan
{
    /// <summary>
    /// AI 服务客户端
    /// </summary>
    public class AIService
    {
        /// <summary>
        /// Copied from AuthService.ApiClient on the first InitializeSync call and null until then,
        /// so both analyze methods call InitializeSync before anything else.
        /// </summary>
        private APIClient _apiClient;
        private AuthService _authService;
        /// <summary>
        /// Once true, InitializeSync never re-reads AuthService.ApiClient, so a client that
        /// AuthService creates later is not picked up.
        /// </summary>
        private bool _initialized = false;

        /// <summary>
        /// Exposed through ServerUrl only; requests go through the shared client, which AuthService
        /// builds with its own server address.
        /// </summary>
        private string _serverUrl;
        public string ServerUrl => _serverUrl;

        // 最大图片大小 1MB
        private const long MAX_IMAGE_SIZE = 1048576;

        /// <summary>
        /// 构造函数（传入AuthService以获取token和设备指纹）
        /// </summary>
        public AIService(AuthService authService, string serverUrl = null)
        {
            // Required because the token, device info and HTTP client all come from it.
            _authService = authService ?? throw new ArgumentNullException(nameof(authService));
            _serverUrl = serverUrl ?? "http://203.0.113.10:3000";
        }

        /// <summary>
        /// 同步初始化 API 客户端
        /// </summary>
        public void InitializeSync()
        {
            if (_initialized) return;
            // PreInitialize must already have run on the AuthService, or the client stored here is
            // null.
            _apiClient = _authService.ApiClient;
            _initialized = true;
        }

        /// <summary>
        /// 调用批量切图相关的图片分析接口（同步）
        /// </summary>
        public AIAnalyzeResult AnalyzeSync(
            string imagePath,
            List<TextureFileInfo> dedicatedTextures = null,
            List<TextureFileInfo> commonTextures = null)
        {
            InitializeSync();

            // 获取 token 用于授权检查
            string token = _authService.Token;

            // 先进行授权验证
            var authResult = _authService.GetAuthSync(token);
            // GetAuthSync may answer from its five-minute cache, so this result can be up to five
            // minutes old; an invalid result stops the call before the file is touched.
            if (!authResult.Valid)
            {
                throw new Exception(authResult.Message ?? "授权验证失败");
            }

            // 文件大小校验（与服务器限制保持一致）
            var fileInfo = new FileInfo(imagePath);
            // FileInfo.Length throws FileNotFoundException for a missing path, so a bad path fails
            // here. The test is strictly greater, so a file of exactly 1048576 bytes is accepted.
            if (fileInfo.Length > MAX_IMAGE_SIZE)
            {
                // Example: a 1572864-byte file gives "最大 1MB，当前 1.50MB"; the limit uses integer
                // division, the current size floating division to two decimals.
                throw new Exception($"图片大小超过限制 (最大 {MAX_IMAGE_SIZE / 1024 / 1024}MB，当前 {fileInfo.Length / 1024.0 / 1024:F2}MB)，请压缩后重试");
            }

            // 读取图片并转换为Base64
            byte[] imageBytes = File.ReadAllBytes(imagePath);
            // Base64 adds about a third, so a file at the cap becomes roughly 1.4 million
            // characters in the request body.
            string imageBase64 = Convert.ToBase64String(imageBytes);

            // Null or empty input leaves an empty list, so the request always carries a list
            // rather than null; each entry keeps only relative path, width and height.
            var dedicatedTexturesList = new List<TextureInfo>();
            if (dedicatedTextures != null && dedicatedTextures.Count > 0)
            {
                dedicatedTexturesList = dedicatedTextures.Select(f => new TextureInfo
                {
                    path = f.relativePath,
                    width = f.width,
                    height = f.height
                }).ToList();
            }

            var commonTexturesList = new List<TextureInfo>();
            if (commonTextures != null && commonTextures.Count > 0)
            {
                commonTexturesList = commonTextures.Select(f => new TextureInfo
                {
                    path = f.relativePath,
                    width = f.width,
                    height = f.height
                }).ToList();
            }

            // 获取challenge响应
            string challengeHeader = null;
            // A challenge is signed when the auth result is the trial type or no token is held;
            // other callers skip this round trip and post without the extra header.
            if (authResult.Type == AuthType.Trial || string.IsNullOrEmpty(token))
            {
                var challengeBody = new DeviceIdRequest
                {
                    deviceId = _authService.DeviceInfo.deviceId
                };
                var challengeResponseJson = _apiClient.PostSync("/api/v1/auth/challenge", challengeBody);
                var challengeResponse = JsonUtility.FromJson<ChallengeResponse>(challengeResponseJson);

                if (!challengeResponse.success)
                {
                    throw new Exception("授权验证失败，请重试");
                }

                // The server's challenge is signed together with the device id; an empty signature
                // aborts before the analysis request is sent.
                var signature = DeviceFingerprint.SignChallenge(challengeResponse.challenge, _authService.DeviceInfo.deviceId);
                if (string.IsNullOrEmpty(signature))
                {
                    throw new Exception("授权验证失败，请重试");
                }

                // Challenge and signature are joined by a colon, e.g. "abc" and "xyz" give
                // "abc:xyz".
                challengeHeader = $"{challengeResponse.challenge}:{signature}";
            }

            // 调用服务器
            var request = new AnalyzeRequest
            {
                image = imageBase64,
                dedicatedTextures = dedicatedTexturesList,
                commonTextures = commonTexturesList,
                deviceInfo = _authService.DeviceInfo
            };

            string responseJson;
            if (!string.IsNullOrEmpty(challengeHeader))
            {
                responseJson = _apiClient.PostWithHeaderSync("/api/v1/analyze", request, "X-Challenge-Response", challengeHeader);
            }
            else
            {
                responseJson = _apiClient.PostSync("/api/v1/analyze", request);
            }

            var response = JsonUtility.FromJson<AnalyzeResponse>(responseJson);

            if (!response.success)
            {
                throw new Exception(response.message ?? "分析失败");
            }

            // TransformResponse carries usage and credit fields but not rawResponse, so the result
            // is rebuilt here with RawResponse and the node count.
            var result = TransformResponse(response);

            // NodeCount is 0 when no structure came back, because CountNodes returns 0 for a null
            // root.
            return new AIAnalyzeResult
            {
                UIStructure = result.UIStructure,
                NodeCount = CountNodes(result.UIStructure?.root),
                RawResponse = response.rawResponse,
                Usage = result.Usage,
                credits = result.credits,
                remainingTrials = result.remainingTrials
            };
        }

        /// <summary>
        /// 将分析响应中的 UUI 转换为本地 UI 结构
        /// </summary>
        private AIAnalyzeResult TransformResponse(AnalyzeResponse response)
        {
            // Only a present uui yields a structure; otherwise usage and credits are dropped as
            // well.
            if (response.data?.uui != null)
            {
                var localUI = UUIAdapter.UuiToLocal(response.data.uui, null);
                return new AIAnalyzeResult
                {
                    UIStructure = localUI,
                    Usage = response.data.usage,
                    credits = response.data.credits,
                    remainingTrials = response.data.remainingTrials
                };
            }

            return new AIAnalyzeResult { UIStructure = null };
        }

        /// <summary>
        /// 计算节点数量
        /// </summary>
        private int CountNodes(UUIRoot root)
        {
            if (root == null) return 0;
            // Counts the root and every descendant recursively; e.g. a root with two children, one
            // of which has one child, gives 1 + 1 + (1 + 1) = 4.
            int count = 1; // root itself
            if (root.children != null)
            {
                foreach (var child in root.children)
                {
                    count += CountNodes(child);
                }
            }
            return count;
        }

        private int CountNodes(UUINode node)
        {
            if (node == null) return 0;
            int count = 1; // node itself
            if (node.children != null)
            {
                foreach (var child in node.children)
                {
                    count += CountNodes(child);
                }
            }
            return count;
        }

        /// <summary>
        /// 调用Unity专属分析接口（同步）
        /// </summary>
        public UnityAnalyzeData AnalyzeUnitySync(
            string imagePath,
            List<TextureFileInfo> dedicatedTextures = null,
            List<TextureFileInfo> commonTextures = null)
        {
            // Same authorization, size, encoding and challenge steps as AnalyzeSync, but posting
            // to the analyze-unity endpoint.
            InitializeSync();

            string token = _authService.Token;
            var authResult = _authService.GetAuthSync(token);
            if (!authResult.Valid)
            {
                throw new Exception(authResult.Message ?? "授权验证失败");
            }

            var fileInfo = new FileInfo(imagePath);
            if (fileInfo.Length > MAX_IMAGE_SIZE)
            {
                throw new Exception($"图片大小超过限制 (最大 {MAX_IMAGE_SIZE / 1024 / 1024}MB，当前 {fileInfo.Length / 1024.0 / 1024:F2}MB)，请压缩后重试");
            }

            byte[] imageBytes = File.ReadAllBytes(imagePath);
            string imageBase64 = Convert.ToBase64String(imageBytes);

            var dedicatedTexturesList = new List<TextureInfo>();
            if (dedicatedTextures != null && dedicatedTextures.Count > 0)
            {
                dedicatedTexturesList = dedicatedTextures.Select(f => new TextureInfo
                {
                    path = f.relativePath,
                    width = f.width,
                    height = f.height
                }).ToList();
            }

            var commonTexturesList = new List<TextureInfo>();
            if (commonTextures != null && commonTextures.Count > 0)
            {
                commonTexturesList = commonTextures.Select(f => new TextureInfo
                {
                    path = f.relativePath,
                    width = f.width,
                    height = f.height
                }).ToList();
            }

            string challengeHeader = null;
            if (authResult.Type == AuthType.Trial || string.IsNullOrEmpty(token))
            {
                var challengeBody = new DeviceIdRequest
                {
                    deviceId = _authService.DeviceInfo.deviceId
                };
                var challengeResponseJson = _apiClient.PostSync("/api/v1/auth/challenge", challengeBody);
                var challengeResponse = JsonUtility.FromJson<ChallengeResponse>(challengeResponseJson);

                if (!challengeResponse.success)
                {
                    throw new Exception("授权验证失败，请重试");
                }

                var signature = DeviceFingerprint.SignChallenge(challengeResponse.challenge, _authService.DeviceInfo.deviceId);
                if (string.IsNullOrEmpty(signature))
                {
                    throw new Exception("授权验证失败，请重试");
                }

                challengeHeader = $"{challengeResponse.challenge}:{signature}";
            }

            var request = new AnalyzeRequest
            {
                image = imageBase64,
                dedicatedTextures = dedicatedTexturesList,
                commonTextures = commonTexturesList,
                deviceInfo = _authService.DeviceInfo
            };

            string responseJson;
            if (!string.IsNullOrEmpty(challengeHeader))
            {
                responseJson = _apiClient.PostWithHeaderSync("/api/v1/analyze-unity", request, "X-Challenge-Response", challengeHeader);
            }
            else
            {
                responseJson = _apiClient.PostSync("/api/v1/analyze-unity", request);
            }

            // Ignoring nulls and unknown members lets the server add or omit fields without
            // breaking deserialization; missing properties keep their defaults.
            var jsonSettings = new JsonSerializerSettings
            {
                NullValueHandling = NullValueHandling.Ignore,
                MissingMemberHandling = MissingMemberHandling.Ignore
            };
            var response = JsonConvert.DeserializeObject<UnityAnalyzeResponse>(responseJson, jsonSettings);

            if (!response.success)
            {
                throw new Exception(response.message ?? "Unity分析失败");
            }

            // Returned as-is, with no UUI conversion or node count; null if the response had no
            // data.
            return response.data;
        }
    }
}
