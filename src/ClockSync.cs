using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using UnityEngine;

namespace AlraVan
{
    /// <summary>
    /// 客户端时间偏差校准
    /// 与服务端混合策略：指数移动平均 + 突变检测
    /// </summary>
    public static class ClockSync
    {
        private static long _offset = 0;          // 时间偏差（毫秒）
        private static long _lastSyncTime = 0;    // 上次同步时间戳
        private static readonly long _syncInterval = 3600 * 1000;  // 同步间隔（1 小时）
        private static readonly long _maxOffsetChange = 60 * 1000; // 最大允许突变（60 秒）

        /// <summary>
        /// 从响应头获取服务端时间并同步
        /// 使用指数移动平均平滑时间偏差
        /// </summary>
        public static void SyncFromHeaders(Dictionary<string, string> headers)
        {
            if (headers == null || !headers.TryGetValue("X-Server-Time", out string serverTimeStr))
            {
                Debug.LogWarning("[ClockSync] 响应头中缺少有效的 X-Server-Time");
                return;
            }

            if (!long.TryParse(serverTimeStr, out long serverTimestamp))
            {
                Debug.LogWarning($"[ClockSync] 无效的服务端时间格式: {serverTimeStr}");
                return;
            }

            long localTimestamp = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
            long newOffset = localTimestamp - serverTimestamp;

            // 指数移动平均：offset = offset * 0.7 + newOffset * 0.3
            // 首次同步（偏差仍为 0）或偏差变化超过 60 秒（突变），直接使用新值
            if (_offset != 0 && Math.Abs(newOffset - _offset) < _maxOffsetChange)
            {
                _offset = (long)Math.Round(_offset * 0.7 + newOffset * 0.3);
            }
            else
            {
                if (_offset != 0)
                    Debug.LogWarning($"[ClockSync] 时间偏差突变: {_offset}ms -> {newOffset}ms");
                _offset = newOffset;
            }

            _lastSyncTime = localTimestamp;

            // 解析处理耗时（可选）
            if (headers.TryGetValue("X-Processing-Time", out string processingTime))
            {
                Debug.Log($"[ClockSync] 服务端处理耗时: {processingTime}ms");
            }

            Debug.Log($"[ClockSync] 已同步，时间偏差: {_offset}ms");
        }

        /// <summary>
        /// 从 HttpResponseMessage 获取服务端时间
        /// </summary>
        public static void SyncFromResponse(HttpResponseMessage response)
        {
            if (response == null) return;

            var headers = new Dictionary<string, string>();

            // 获取 X-Server-Time
            if (response.Headers.TryGetValues("X-Server-Time", out var serverTimeValues))
            {
                foreach (var val in serverTimeValues)
                {
                    headers["X-Server-Time"] = val;
                    break;
                }
            }

            // 获取 X-Processing-Time（可选）
            if (response.Headers.TryGetValues("X-Processing-Time", out var processingTimeValues))
            {
                foreach (var val in processingTimeValues)
                {
                    headers["X-Processing-Time"] = val;
                    break;
                }
            }

            SyncFromHeaders(headers);
        }

        /// <summary>
        /// 获取校准后的时间（考虑时间偏差）
        /// </summary>
        public static long GetCorrectedTime()
        {
            long now = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();

            // 警告：超过 1 小时未同步
            if (_lastSyncTime > 0 && now - _lastSyncTime > _syncInterval)
            {
                Debug.LogWarning("[ClockSync] 警告：超过 1 小时未同步服务端时间");
            }

            return now - _offset;
        }

        /// <summary>
        /// 获取当前时间偏差（毫秒）
        /// </summary>
        public static long GetOffset()
        {
            return _offset;
        }

        /// <summary>
        /// 是否需要强制重新同步（偏差超过阈值）
        /// </summary>
        public static bool IsOffsetTooLarge(long threshold = 180 * 1000)
        {
            return Math.Abs(_offset) > threshold;
        }

        /// <summary>
        /// 强制重新同步
        /// </summary>
        public static async Task<(long offset, long latency)> ForceSyncAsync(string serverUrl)
        {
            try
            {
                var handler = new HttpClientHandler
                {
                    AllowAutoRedirect = true
                };
                var healthUrl = serverUrl + "/api/v1/health";
                long startTime = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
                using (var client = new HttpClient(handler))
                {
                    client.Timeout = TimeSpan.FromSeconds(3);
                    var request = new HttpRequestMessage(HttpMethod.Head, healthUrl);
                    var response = await client.SendAsync(request);
                    SyncFromResponse(response);
                    long latency = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() - startTime;
                    Debug.Log($"[ClockSync] 强制同步完成，延迟: {latency}ms");
                    return (_offset, latency);
                }
            }
            catch (Exception e)
            {
                Debug.LogError($"[ClockSync] 强制同步失败: {e.Message}");
                throw;
            }
        }

        /// <summary>
        /// 重置时间偏差（用于测试或重新初始化）
        /// </summary>
        public static void Reset()
        {
            _offset = 0;
            _lastSyncTime = 0;
            Debug.Log("[ClockSync] 已重置时间偏差");
        }
    }
}
