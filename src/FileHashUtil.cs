/*
 * Hashes files with SHA-256 into lowercase hex, either over the whole content or over a cheap
 * sample, and compares files by that sample. Quick hashes are remembered per path string and
 * reused while the file's last-write time in UTC is unchanged; ClearCache drops all entries or
 * one. Failures are logged and reported as null rather than thrown.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Collections.Generic;
using UnityEngine;

namespace AlraVan
{
    public static class FileHashUtil
    {
        private const int SAMPLE_SIZE = 1024;

        /// <summary>
        /// Keys are the path strings exactly as passed in and are compared ordinally, so two
        /// spellings of the same file get separate entries.
        /// </summary>
        private static readonly Dictionary<string, (DateTime ModifiedTime, string Hash)> _hashCache
            = new Dictionary<string, (DateTime, string)>();

        public static string ComputeQuickHash(string filePath)
        {
            if (!File.Exists(filePath)) return null;

            try
            {
                var modifiedTime = File.GetLastWriteTimeUtc(filePath);
                if (_hashCache.TryGetValue(filePath, out var cached)
                    && cached.ModifiedTime == modifiedTime)
                {
                    return cached.Hash;
                }

                var hash = ComputeQuickHashInternal(filePath);
                _hashCache[filePath] = (modifiedTime, hash);
                return hash;
            }
            catch (Exception e)
            {
                Debug.LogWarning($"[FileHashUtil] 计算哈希失败: {filePath} - {e.Message}");
                return null;
            }
        }

        private static string ComputeQuickHashInternal(string filePath)
        {
            using (var sha256 = SHA256.Create())
            using (var stream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                var fileSize = stream.Length;

                // Files of up to 2048 bytes are hashed whole, so for them the quick hash equals
                // ComputeFullHash.
                if (fileSize <= SAMPLE_SIZE * 2)
                {
                    var allData = new byte[fileSize];
                    stream.Read(allData, 0, (int)fileSize);
                    return BitConverter.ToString(sha256.ComputeHash(allData)).Replace("-", "").ToLowerInvariant();
                }

                // Larger files hash 2056 bytes: the first 1024, then the 8-byte length, then the
                // last 1024. For a 5000-byte file that means bytes 0–1023, the value 5000 and
                // bytes 3976–4999, so changes confined to the middle leave the hash unchanged.
                var combinedData = new byte[SAMPLE_SIZE * 2 + 8];

                var headerData = new byte[SAMPLE_SIZE];
                stream.Read(headerData, 0, SAMPLE_SIZE);
                Buffer.BlockCopy(headerData, 0, combinedData, 0, SAMPLE_SIZE);

                var sizeBytes = BitConverter.GetBytes(fileSize);
                Buffer.BlockCopy(sizeBytes, 0, combinedData, SAMPLE_SIZE, 8);

                stream.Seek(-SAMPLE_SIZE, SeekOrigin.End);
                var tailData = new byte[SAMPLE_SIZE];
                stream.Read(tailData, 0, SAMPLE_SIZE);
                Buffer.BlockCopy(tailData, 0, combinedData, SAMPLE_SIZE + 8, SAMPLE_SIZE);

                return BitConverter.ToString(sha256.ComputeHash(combinedData)).Replace("-", "").ToLowerInvariant();
            }
        }

        public static string ComputeFullHash(string filePath)
        {
            if (!File.Exists(filePath)) return null;
            try
            {
                using (var sha256 = SHA256.Create())
                using (var stream = File.OpenRead(filePath))
                {
                    return BitConverter.ToString(sha256.ComputeHash(stream))
                        .Replace("-", "").ToLowerInvariant();
                }
            }
            catch (Exception e)
            {
                Debug.LogWarning($"[FileHashUtil] 计算完整哈希失败: {filePath} - {e.Message}");
                return null;
            }
        }

        public static bool? AreFilesIdentical(string filePath1, string filePath2)
        {
            if (!File.Exists(filePath1) || !File.Exists(filePath2)) return null;

            var info1 = new FileInfo(filePath1);
            var info2 = new FileInfo(filePath2);
            // Differing lengths settle the answer without reading either file; equal lengths fall
            // back to the sampled hash, so true means the samples match.
            if (info1.Length != info2.Length) return false;

            var hash1 = ComputeQuickHash(filePath1);
            var hash2 = ComputeQuickHash(filePath2);
            // Null here means a hash could not be computed, not that the files differ.
            if (hash1 == null || hash2 == null) return null;

            return hash1 == hash2;
        }

        public static void ClearCache()
        {
            _hashCache.Clear();
        }

        public static void ClearCache(string filePath)
        {
            _hashCache.Remove(filePath);
        }
    }
}
