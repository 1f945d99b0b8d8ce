/*
 * Sends JSON requests to one server base URL and returns the raw response text, leaving parsing to
 * the caller. Callers configure the instance through the setters. Each public call reads the
 * current token, device id, device info and signing settings at that moment and passes them as
 * arguments to a static worker. Each worker builds its own HttpClient, attaches headers, blocks
 * until the response arrives, hands the response to ClockSync, and turns a non-success status into
 * an AppException through CreateErrorFromResponse. The obsolete generic async methods run the same
 * synchronous calls on the thread pool and deserialize the result with JsonUtility.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;

namespace AlraVan
{
    public class APIClient
    {
        private string _serverUrl;
        private string _token;
        private string _deviceId;
        private DeviceInfo _deviceInfo;
        private string _signSecret;
        /// <summary>
        /// Starts true, so signing headers are attached to every POST until DisableSigning is
        /// called.
        /// </summary>
        private bool _signEnabled = true;
        /// <summary>
        /// Milliseconds; the default of 60000 gives each request a 60-second limit.
        /// </summary>
        private int _timeout = 60000;
        /// <summary>
        /// Read once here and passed to the workers as a plain string, so the workers never touch
        /// Application, including when PostAsync runs them on a thread-pool thread.
        /// </summary>
        private string _unityVersion;

        /// <summary>
        /// Returns the signing secret exactly as given to SetSignSecret, or null before that.
        /// </summary>
        public string SecretKey => _signSecret;
        public string Token => _token;

        public APIClient(string serverUrl, int timeout = 60000)
        {
            // Trailing slashes are removed because endpoints are appended directly; a base ending
            // in "api/" plus "/login" becomes "api/login", not "api//login".
            _serverUrl = serverUrl.TrimEnd('/');
            _timeout = timeout;
            _unityVersion = UnityEngine.Application.unityVersion;
        }

        public void SetToken(string token)
        {
            // A null or empty token means no Authorization header; otherwise it is sent as a
            // Bearer token on every POST, and on GET only when requireAuth is true.
            _token = token;
        }

        public void SetDeviceId(string deviceId)
        {
            _deviceId = deviceId;
        }

        public void SetDeviceInfo(DeviceInfo info)
        {
            // When set, POST requests add X-Platform, X-HWF and the whole object as JSON in
            // X-Device-Info; GET requests never send these.
            _deviceInfo = info;
        }

        public void SetSignSecret(string secret)
        {
            _signSecret = secret;
        }

        public void EnableSigning()
        {
            _signEnabled = true;
        }

        public void DisableSigning()
        {
            // Only stops the signing headers from being attached; PostSync and PostWithHeaderSync
            // still compute them with RequestSigner.
            _signEnabled = false;
        }

        /// <summary>
        /// 同步版本（用于 Editor，主线程解析）
        /// </summary>
        public string PostSync(string endpoint, object data)
        {
            string json;
            // A null payload is sent as the empty object "{}", and the same string is passed to
            // the signer, so the signed body and the sent body always match.
            if (data != null)
            {
                json = JsonUtility.ToJson(data);
            }
            else
            {
                json = "{}";
            }

            // The signer receives the endpoint path, not the full URL built below.
            var headers = RequestSigner.SignRequest(endpoint, "POST", json, _deviceId, _signSecret);
            return DoPostSync(_serverUrl + endpoint, json, _deviceId, _token, _deviceInfo, headers, _signEnabled, _timeout, _unityVersion);
        }

        public string PostEmptySync(string endpoint)
        {
            return PostSync(endpoint, null);
        }

        public string GetSync(string endpoint, bool requireAuth = true)
        {
            // With requireAuth false the token is replaced by null, so no Authorization header is
            // sent; GET requests carry no signing or device-info headers.
            return DoGetSync(_serverUrl + endpoint, _deviceId, requireAuth ? _token : null, _timeout, _unityVersion);
        }

        public string PostWithHeaderSync(string endpoint, object data, string headerName, string headerValue)
        {
            string json = JsonUtility.ToJson(data);
            var headers = RequestSigner.SignRequest(endpoint, "POST", json, _deviceId, _signSecret);
            // headerName and headerValue go through Headers.Add, which throws for content header
            // names such as Content-Type and for values it cannot parse; the worker logs that
            // exception and rethrows it.
            return DoPostWithHeaderSync(_serverUrl + endpoint, json, _deviceId, _token, _deviceInfo, headers, _signEnabled, headerName, headerValue, _timeout, _unityVersion);
        }

        /// <summary>
        /// 根据 HTTP 状态码 + 服务器返回体构造结构化异常
        /// </summary>
        private static AppException CreateErrorFromResponse(int statusCode, string reasonPhrase, string responseText)
        {
            string errorCode = "UNKNOWN";
            // The reason phrase is the fallback message, used when the body has no non-empty
            // message field.
            string message = reasonPhrase;

            // 尝试解析服务器返回的错误信息
            try
            {
                // The surrounding try/catch swallows any parse failure, such as an HTML error
                // page, leaving the defaults in place.
                if (!string.IsNullOrEmpty(responseText))
                {
                    var err = JsonUtility.FromJson<ErrorResponse>(responseText);
                    if (err != null)
                    {
                        if (!string.IsNullOrEmpty(err.error)) errorCode = err.error;
                        if (!string.IsNullOrEmpty(err.message)) message = err.message;
                    }
                }
            }
            catch
            {
            }

            // 兜底映射：仅在解析失败时按 HTTP 状态码推断错误码。
            if (errorCode == "UNKNOWN")
            {
                // Reached when the body gave no usable error code, including a body whose error is
                // literally "UNKNOWN". For example, 403 with body {"message":"No credits"} yields
                // ErrorCodes.INSUFFICIENT_CREDITS with message "No credits"; 404 with an empty
                // body yields "HTTP_ERROR" with the reason phrase; 502 yields
                // ErrorCodes.SERVER_OFFLINE.
                errorCode = statusCode switch
                {
                    401 => ErrorCodes.UNAUTHORIZED,
                    403 => ErrorCodes.INSUFFICIENT_CREDITS,
                    429 => ErrorCodes.RATE_LIMITED,
                    _ => statusCode >= 500 ? ErrorCodes.SERVER_OFFLINE : "HTTP_ERROR"
                };
            }

            return new AppException(errorCode, message) { StatusCode = statusCode };
        }

        /// <summary>
        /// 同步 POST 实现
        /// </summary>
        private static string DoPostSync(string url, string json, string deviceId, string token,
            DeviceInfo deviceInfo, Dictionary<string, string> signHeaders, bool signEnabled, int timeout, string unityVersion)
        {
            try
            {
                // A new handler and client are created per call and disposed by the using blocks
                // once the body has been read.
                var handler = new HttpClientHandler
                {
                    AllowAutoRedirect = true
                };

                using (var httpClient = new HttpClient(handler))
                using (var request = new HttpRequestMessage(HttpMethod.Post, url))
                {
                    // HttpClient allows Timeout to change only before its first request, so it is
                    // set before SendAsync; a timeout surfaces as a cancellation exception that
                    // the catch below logs and rethrows.
                    httpClient.Timeout = TimeSpan.FromMilliseconds(timeout);
                    request.Content = new StringContent(json, Encoding.UTF8, "application/json");
                    request.Headers.Add("X-Device-ID", deviceId ?? "unknown");
                    request.Headers.Add("X-Unity-Version", unityVersion);

                    // TryAddWithoutValidation adds the signer's values as given, bypassing
                    // HttpClient's header format parsing.
                    if (signEnabled && signHeaders != null)
                    {
                        foreach (var kvp in signHeaders)
                        {
                            request.Headers.TryAddWithoutValidation(kvp.Key, kvp.Value);
                        }
                    }

                    if (!string.IsNullOrEmpty(token))
                    {
                        request.Headers.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", token);
                    }

                    if (deviceInfo != null)
                    {
                        request.Headers.Add("X-Platform", deviceInfo.platform);
                        request.Headers.Add("X-HWF", deviceInfo.hwf);
                        request.Headers.Add("X-Device-Info", JsonUtility.ToJson(deviceInfo));
                    }

                    // GetAwaiter().GetResult() blocks the calling thread and rethrows the original
                    // exception rather than an AggregateException.
                    var response = httpClient.SendAsync(request).GetAwaiter().GetResult();
                    // ClockSync is given the response before the status check, so failed responses
                    // reach it too.
                    ClockSync.SyncFromResponse(response);

                    string responseText = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                    Console.WriteLine($"[APIClient] POST {url} -> {(int)response.StatusCode}");

                    if (!response.IsSuccessStatusCode)
                    {
                        // Thrown inside the try, so the AppException is also logged by the catch
                        // before it propagates.
                        throw CreateErrorFromResponse((int)response.StatusCode, response.ReasonPhrase, responseText);
                    }

                    return responseText;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine($"[APIClient] POST Error: {ex.Message}");
                // The bare throw keeps the original stack trace; logging is the only handling done
                // here.
                throw;
            }
        }

        /// <summary>
        /// 同步 GET 实现
        /// </summary>
        private static string DoGetSync(string url, string deviceId, string token, int timeout, string unityVersion)
        {
            try
            {
                var handler = new HttpClientHandler
                {
                    AllowAutoRedirect = true
                };

                using (var httpClient = new HttpClient(handler))
                using (var request = new HttpRequestMessage(HttpMethod.Get, url))
                {
                    httpClient.Timeout = TimeSpan.FromMilliseconds(timeout);

                    if (!string.IsNullOrEmpty(token))
                    {
                        request.Headers.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", token);
                    }

                    request.Headers.Add("X-Device-ID", deviceId ?? "unknown");
                    request.Headers.Add("X-Unity-Version", unityVersion);

                    var response = httpClient.SendAsync(request).GetAwaiter().GetResult();
                    ClockSync.SyncFromResponse(response);

                    string responseText = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                    Console.WriteLine($"[APIClient] GET {url} -> {(int)response.StatusCode}");

                    if (!response.IsSuccessStatusCode)
                    {
                        throw CreateErrorFromResponse((int)response.StatusCode, response.ReasonPhrase, responseText);
                    }

                    return responseText;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine($"[APIClient] GET Error: {ex.Message}");
                throw;
            }
        }

        /// <summary>
        /// 同步 POST with Header 实现
        /// </summary>
        private static string DoPostWithHeaderSync(string url, string json, string deviceId, string token,
            DeviceInfo deviceInfo, Dictionary<string, string> signHeaders, bool signEnabled,
            string headerName, string headerValue, int timeout, string unityVersion)
        {
            try
            {
                var handler = new HttpClientHandler
                {
                    AllowAutoRedirect = true
                };

                using (var httpClient = new HttpClient(handler))
                using (var request = new HttpRequestMessage(HttpMethod.Post, url))
                {
                    httpClient.Timeout = TimeSpan.FromMilliseconds(timeout);
                    request.Content = new StringContent(json, Encoding.UTF8, "application/json");
                    request.Headers.Add("X-Device-ID", deviceId ?? "unknown");
                    request.Headers.Add(headerName, headerValue);
                    request.Headers.Add("X-Unity-Version", unityVersion);

                    if (signEnabled && signHeaders != null)
                    {
                        foreach (var kvp in signHeaders)
                        {
                            request.Headers.TryAddWithoutValidation(kvp.Key, kvp.Value);
                        }
                    }

                    if (!string.IsNullOrEmpty(token))
                    {
                        request.Headers.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", token);
                    }

                    if (deviceInfo != null)
                    {
                        request.Headers.Add("X-Platform", deviceInfo.platform);
                        request.Headers.Add("X-HWF", deviceInfo.hwf);
                        request.Headers.Add("X-Device-Info", JsonUtility.ToJson(deviceInfo));
                    }

                    var response = httpClient.SendAsync(request).GetAwaiter().GetResult();
                    ClockSync.SyncFromResponse(response);

                    string responseText = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                    Console.WriteLine($"[APIClient] POST(Header) {url} -> {(int)response.StatusCode}");

                    if (!response.IsSuccessStatusCode)
                    {
                        throw CreateErrorFromResponse((int)response.StatusCode, response.ReasonPhrase, responseText);
                    }

                    return responseText;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine($"[APIClient] POST(Header) Error: {ex.Message}");
                throw;
            }
        }

        [Obsolete("请使用 PostSync + 主线程解析")]
        public async Task<T> PostAsync<T>(string endpoint, object data) where T : new()
        {
            // Task.Run moves the blocking call onto a thread-pool thread; an exception from
            // PostSync surfaces at the await.
            string responseText = await Task.Run(() => PostSync(endpoint, data));
            var result = JsonUtility.FromJson<T>(responseText);
            // A null deserialization result is replaced by a new T, so callers always receive an
            // object.
            return result ?? new T();
        }

        [Obsolete("请使用 GetSync + 主线程解析")]
        public async Task<T> GetAsync<T>(string endpoint, bool requireAuth = true) where T : new()
        {
            string responseText = await Task.Run(() => GetSync(endpoint, requireAuth));
            var result = JsonUtility.FromJson<T>(responseText);
            return result ?? new T();
        }
    }
}
