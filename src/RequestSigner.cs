/*
 * Produces HMAC-SHA256 request headers and fetches the signing secret from a server.
 * FetchSignSecretSync posts the device ID and, on a successful response, decodes the returned
 * apiContext into the key string. SignRequest then signs a timestamp, a fresh nonce and the body
 * with that key. ComputeHash gives plain SHA-256 hex, and errors are written to the console and
 * returned as null.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using UnityEngine;
using Newtonsoft.Json.Linq;

namespace AlraVan
{
    public static class RequestSigner
    {
        public static System.Collections.Generic.Dictionary<string, string> SignRequest(
            string endpoint, string method, string body,
            string deviceId, string secretKey)
        {
            // Without a key no headers are produced, so SignWithKey's "unsigned" fallback is never
            // reached from here.
            if (string.IsNullOrEmpty(secretKey)) return null;

            try
            {
                string timestamp = ClockSync.GetCorrectedTime().ToString();
                string nonce = GenerateNonceHex(16);
                // The signed text is timestamp:nonce:body, with a null or empty body replaced by
                // {}, for example 123:ab12…:{}. Endpoint, method and deviceId do not enter it, so
                // a verifier must rebuild the same three-part string.
                string sigInput = $"{timestamp}:{nonce}:{(string.IsNullOrEmpty(body) ? "{}" : body)}";
                string signature = SignWithKey(sigInput, secretKey);

                return new System.Collections.Generic.Dictionary<string, string>
                {
                    { "X-Timestamp", timestamp },
                    { "X-Nonce", nonce },
                    { "X-Signature", signature }
                };
            }
            catch (Exception ex)
            {
                Console.WriteLine("[RequestSigner] 签名生成失败: " + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// 16 random bytes become 32 lowercase hex characters.
        /// </summary>
        private static string GenerateNonceHex(int byteCount)
        {
            byte[] bytes = new byte[byteCount];
            using (var rng = RandomNumberGenerator.Create())
            {
                rng.GetBytes(bytes);
            }
            return BitConverter.ToString(bytes).Replace("-", "").ToLower();
        }

        public static string SignWithKey(string data, string key)
        {
            if (string.IsNullOrEmpty(key)) return "unsigned";
            using (HMACSHA256 hmac = new HMACSHA256(Encoding.UTF8.GetBytes(key)))
            {
                byte[] hashBytes = hmac.ComputeHash(Encoding.UTF8.GetBytes(data));
                return BitConverter.ToString(hashBytes).Replace("-", "").ToLower();
            }
        }

        public static string FetchSignSecretSync(string serverUrl, string deviceId, int timeout = 5000)
        {
            string url = serverUrl + "/api/v1/auth/config";
            try
            {
                HttpClientHandler handler = new HttpClientHandler();
                handler.AllowAutoRedirect = true;
                
                var jsonBody = JsonUtility.ToJson(new DeviceIdRequest { deviceId = deviceId });
                
                using (HttpClient client = new HttpClient(handler))
                using (var request = new HttpRequestMessage(HttpMethod.Post, url))
                {
                    client.Timeout = TimeSpan.FromMilliseconds(timeout);
                    var content = new StringContent(jsonBody, Encoding.UTF8, "application/json");
                    request.Content = content;
                    request.Headers.Add("X-Device-ID", deviceId ?? "unknown");
                    
                    // Blocks the calling thread until the response arrives or the timeout set
                    // above expires; a timeout surfaces as an exception and gives a null result.
                    var response = client.SendAsync(request).GetAwaiter().GetResult();
                    string responseJson = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                    
                    Console.WriteLine($"[RequestSigner] POST {url} -> {(int)response.StatusCode}");
                    
                    // Any non-2xx status returns null without parsing. A 2xx body must also have
                    // success set to true and a non-empty apiContext to yield a key.
                    if (!response.IsSuccessStatusCode) return null;
                    
                    var resp = JsonUtility.FromJson<AuthConfigResponse>(responseJson);
                    if (resp != null && resp.success)
                    {
                        if (!string.IsNullOrEmpty(resp.data?.apiContext))
                        {
                            return Deobfuscate(resp.data.apiContext);
                        }
                    }
                    return null;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("[RequestSigner] Error: " + ex.Message);
                return null;
            }
        }

        private static string Deobfuscate(string obfuscated)
        {
            if (string.IsNullOrEmpty(obfuscated)) return null;
            try
            {
                // Reverses the string, subtracts 3 from each character code, then Base64-decodes
                // the result and reads the bytes as UTF-8. For example @@TT reverses to TT@@,
                // shifts to QQ== and decodes to the single byte 0x41, "A". Malformed Base64 is
                // caught and gives null.
                char[] chars = obfuscated.ToCharArray();
                Array.Reverse(chars);
                string reversed = new string(chars);
                
                char[] decodeChars = new char[reversed.Length];
                for (int i = 0; i < reversed.Length; i++)
                {
                    decodeChars[i] = (char)(reversed[i] - 3);
                }
                
                string base64 = new string(decodeChars);
                byte[] utfBytes = Convert.FromBase64String(base64);
                return Encoding.UTF8.GetString(utfBytes);
            }
            catch (Exception ex)
            {
                Console.WriteLine("[RequestSigner] Deobfuscate error: " + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Hashes the string's UTF-8 bytes, so it returns the same 64-character hex as the
        /// byte-array overload given Encoding.UTF8.GetBytes of that string.
        /// </summary>
        public static string ComputeHash(string data)
        {
            using (var sha256 = System.Security.Cryptography.SHA256.Create())
            {
                var hashBytes = sha256.ComputeHash(System.Text.Encoding.UTF8.GetBytes(data));
                return BitConverter.ToString(hashBytes).Replace("-", "").ToLower();
            }
        }

        public static string ComputeHash(byte[] data)
        {
            using (var sha256 = System.Security.Cryptography.SHA256.Create())
            {
                var hashBytes = sha256.ComputeHash(data);
                return BitConverter.ToString(hashBytes).Replace("-", "").ToLower();
            }
        }
    }

    /// <summary>
    /// Plain serializable field holders that JsonUtility can fill; the field names must match the
    /// JSON keys. Of these fields, only success and data.apiContext are read above.
    /// </summary>
    [Serializable]
    public class AuthConfigResponse
    {
        public bool success;
        public AuthConfigData data;
        public string message;
    }

    [Serializable]
    public class AuthConfigData
    {
        public string apiContext;
        public bool secureMode;
        public string apiVersion;
        public long timestamp;
    }
}
