/*
 * Builds a DeviceInfo snapshot of the editor machine from Unity's SystemInfo and Application
 * values, plus a stored ID and a SHA-256 fingerprint of the hardware fields. Collect fills every
 * field before hashing, so the fingerprint depends on platform, arch, CPU count, CPU model and OS
 * string but not on the device ID or Unity version.
 */
using UnityEngine;
using UnityEditor;
using Newtonsoft.Json;
using System;
using System.Security.Cryptography;
using System.Text;

namespace AlraVan
{
    public static class DeviceInfoCollector
    {
        public static DeviceInfo Collect()
        {
            var info = new DeviceInfo
            {
                deviceId = GenerateDeviceId(),
                platform = GetPlatform(),
                arch = GetArch(),
                cpus = SystemInfo.processorCount,
                cpuModel = SystemInfo.processorType,
                unityVersion = Application.unityVersion,
                osVersion = SystemInfo.operatingSystem
            };
            
            // Must run after the initializer, since the fingerprint reads the fields set there.
            info.hwf = ComputeHardwareFingerprint(info);
            return info;
        }
        
        private static string GenerateDeviceId()
        {
            // The ID is generated once and then reused from EditorPrefs; because the seed includes
            // the current tick count, deleting the pref yields a different ID on the same machine.
            var savedId = EditorPrefs.GetString("AlraVan_DeviceId", "");
            if (string.IsNullOrEmpty(savedId))
            {
                var raw = $"{SystemInfo.deviceUniqueIdentifier}_{SystemInfo.processorCount}_{SystemInfo.systemMemorySize}_{DateTime.Now.Ticks}";
                using (var sha256 = SHA256.Create())
                {
                    var hash = BitConverter.ToString(sha256.ComputeHash(Encoding.UTF8.GetBytes(raw)));
                    // A SHA-256 hex string has 64 characters; keeping the first 32, lowercased,
                    // leaves a 128-bit ID.
                    savedId = hash.Replace("-", "").Substring(0, 32).ToLower();
                }
                EditorPrefs.SetString("AlraVan_DeviceId", savedId);
            }
            return savedId;
        }
        
        private static string ComputeHardwareFingerprint(DeviceInfo info)
        {
            var raw = $"{info.platform}:{info.arch}:{info.cpus}:{info.cpuModel}:{info.osVersion}";
            using (var sha256 = SHA256.Create())
            {
                return BitConverter.ToString(sha256.ComputeHash(Encoding.UTF8.GetBytes(raw)))
                    .Replace("-", "").ToLower();
            }
        }
        
        private static string GetPlatform()
        {
            // Only the three editor platforms are mapped; any other value reports unknown.
            switch (Application.platform)
            {
                case RuntimePlatform.WindowsEditor:
                    return "win32";
                case RuntimePlatform.OSXEditor:
                    return "darwin";
                case RuntimePlatform.LinuxEditor:
                    return "linux";
                default:
                    return "unknown";
            }
        }
        
        private static string GetArch()
        {
            var cpu = SystemInfo.processorType?.ToLower() ?? "";
            // For example a processor string "Apple M2" lowercases to "apple m2" and counts as
            // ARM; an IntPtr.Size of 8 means a 64-bit process, so the result is arm64.
            if (cpu.Contains("arm") || cpu.Contains("apple m"))
                return IntPtr.Size == 8 ? "arm64" : "arm";
            return IntPtr.Size == 8 ? "x64" : "ia32";
        }
        
        private static string GetDetailedHardwareInfo()
        {
            return SystemInfo.deviceUniqueIdentifier;
        }
    }
}
