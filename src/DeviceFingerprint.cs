using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using UnityEngine;

namespace AlraVan
{
    /// <summary>
    /// 设备指纹生成器 - 跨平台设备绑定与防护系统
    /// 实现多维度硬件采集、加密存储、防护和额度验证
    /// </summary>
    public static class DeviceFingerprint
    {
        // 存储路径优先级列表
        private static readonly Func<string>[] StoragePaths = {
            // 优先级1：用户主目录隐藏目录
            () => Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.UserProfile),
                ".alravan", "device.sig"
            ),
            // 优先级2：用户配置目录
            () => Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                ".alravan", "device.token"
            ),
            // 优先级3：临时目录隐藏文件
            () => Path.Combine(
                Path.GetTempPath(),
                ".sys_cache_" + SimpleHash(Environment.UserName)
            ),
            // 优先级4：系统目录伪装成缓存文件
            () => Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                "Microsoft", "Windows", "INetCache", "device_meta"
            )
        };

        // 排除的无效硬件ID列表
        private static readonly string[] InvalidValues = {
            "0", "00000000", "0000000000", "000000000000", "0000000000000000",
            "1111111111", "FFFFFFFF", "FFFFFFFFFFFFFFFF",
            "Default", "Default string", "Default String",
            "To be filled by O.E.M.", "To Be Filled By O.E.M.",
            "Unknown", "UNKNOWN", "N/A", "n/a", "NA", "None", "NONE", "none", "Not Available", "NOT AVAILABLE",
            "System Serial Number", "System Serial Number", "Base Board Serial Number", "Not Present"
        };

        // 缓存的硬件特征（启动时采集并缓存）
        private static HardwareFeatures _cachedHardware = null;

        /// <summary>
        /// 获取加密密钥（使用机器特定信息生成，防止跨机器伪造）
        /// </summary>
        private static string EncryptKey
        {
            get
            {
                // 使用机器名 + 插件标识生成密钥
                string baseKey = "<DEVICE_BINDING_SALT>";
                string machineHint = Environment.MachineName ?? "unknown";
                return SimpleHash(baseKey + machineHint);
            }
        }

        #region 公共API

        /// <summary>
        /// 生成设备指纹结果
        /// </summary>
        public static DeviceFingerprintResult Generate()
        {
            // 确保硬件特征已采集并缓存
            CacheHardwareFeatures();

            var hardware = GetCachedHardwareFeatures();
            var storedBindings = ReadAllBindings();

            // 硬件变动检测与分析
            var analysis = AnalyzeHardwareChange(storedBindings, hardware);

            // 计算设备ID
            var deviceId = ComputeDeviceId(hardware);

            // 同步写入所有存储位置（仅在非硬件变动时）
            if (analysis.ShouldUpdateStorage)
            {
                SaveBinding(deviceId, hardware);
            }

            return new DeviceFingerprintResult
            {
                DeviceId = deviceId,
                IsValid = analysis.IsValid,
                HasChanged = analysis.HasChanged,
                TrialExhausted = analysis.TrialExhausted,
                Message = analysis.Message,
                Confidence = analysis.Confidence,
                HardwareChange = analysis.ChangeDetails
            };
        }

        /// <summary>
        /// 缓存硬件特征（启动时调用，主线程执行）
        /// </summary>
        public static void CacheHardwareFeatures()
        {
            if (_cachedHardware != null)
                return;

            _cachedHardware = CollectHardwareFeaturesInternal();
        }

        /// <summary>
        /// 获取缓存的硬件特征
        /// </summary>
        private static HardwareFeatures GetCachedHardwareFeatures()
        {
            if (_cachedHardware != null)
                return _cachedHardware;

            // 未缓存时的后备方案
            Console.WriteLine("[DeviceFingerprint] Warning: Hardware features not cached, collecting...");
            return _cachedHardware ?? (_cachedHardware = CollectHardwareFeaturesSafe());
        }

        /// <summary>
        /// 安全的多线程硬件信息采集（避免在非主线程调用 Unity API）
        /// </summary>
        private static HardwareFeatures CollectHardwareFeaturesSafe()
        {
            var hardware = new HardwareFeatures
            {
                Core = new Dictionary<string, string>(),
                Auxiliary = new Dictionary<string, string>()
            };

            try
            {
                // WMIC查询核心硬件（权重：60%）
                hardware.Core["motherboardUuid"] = ExecWmic("csproduct get uuid", @"UUID\s+([A-F0-9\-]{36})");
                hardware.Core["cpuProcessorId"] = ExecWmic("cpu get processorid", @"ProcessorId\s+([A-F0-9]+)");
                hardware.Core["systemDiskSerial"] = GetSystemDiskSerial();
                hardware.Core["primaryMac"] = GetPrimaryMacAddress();

                // 辅助硬件特征（权重：25%）
                hardware.Auxiliary["cpuModel"] = ExecWmic("cpu get name", @"Name\s+(.+)");
                hardware.Auxiliary["cpuCores"] = Environment.ProcessorCount.ToString();
                hardware.Auxiliary["allDiskSerials"] = string.Join(",", GetAllDiskSerials());
                hardware.Auxiliary["allMacAddresses"] = string.Join(",", GetAllMacAddresses());

                // 注：memoryGB 需要在主线程采集，由调用者补充
            }
            catch (Exception ex)
            {
                Console.WriteLine("[DeviceFingerprint] 硬件信息采集失败: " + ex.Message);
            }

            return hardware;
        }

        /// <summary>
        /// 硬件信息采集（主线程执行，缓存结果）
        /// </summary>
        private static HardwareFeatures CollectHardwareFeaturesInternal()
        {
            var hardware = CollectHardwareFeaturesSafe();

            // memoryGB 需要在主线程用 Unity API 采集
            try
            {
                hardware.Auxiliary["memoryGB"] = Math.Round(SystemInfo.systemMemorySize / 1024.0).ToString();
            }
            catch { }

            return hardware;
        }

        /// <summary>
        /// 硬件信息采集（已缓存则返回缓存）
        /// </summary>
        private static HardwareFeatures CollectHardwareFeatures()
        {
            return GetCachedHardwareFeatures();
        }

        /// <summary>
        /// 执行WMIC命令
        /// </summary>
        private static string ExecWmic(string command, string regex)
        {
            try
            {
                var proc = new Process
                {
                    StartInfo = new ProcessStartInfo
                    {
                        FileName = "cmd.exe",
                        Arguments = "/c wmic " + command,
                        RedirectStandardOutput = true,
                        UseShellExecute = false,
                        CreateNoWindow = true
                    }
                };
                proc.Start();
                var output = proc.StandardOutput.ReadToEnd();
                proc.WaitForExit(5000);

                var match = Regex.Match(output, regex, RegexOptions.IgnoreCase);
                if (match.Success)
                {
                    var value = match.Groups[1].Value.Trim();
                    return IsValidHardwareId(value) ? value : null;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("[DeviceFingerprint] WMIC执行失败: " + ex.Message);
            }
            return null;
        }

        /// <summary>
        /// 获取系统盘序列号
        /// </summary>
        private static string GetSystemDiskSerial()
        {
            return ExecWmic("diskdrive where Index=0 get serialnumber", @"SerialNumber\s+(.+)");
        }

        /// <summary>
        /// 获取所有磁盘序列号
        /// </summary>
        private static List<string> GetAllDiskSerials()
        {
            var serials = new List<string>();
            try
            {
                var proc = new Process
                {
                    StartInfo = new ProcessStartInfo
                    {
                        FileName = "cmd.exe",
                        Arguments = "/c wmic diskdrive get serialnumber",
                        RedirectStandardOutput = true,
                        UseShellExecute = false,
                        CreateNoWindow = true
                    }
                };
                proc.Start();
                var output = proc.StandardOutput.ReadToEnd();
                proc.WaitForExit();

                var lines = output.Split('\n').Skip(1);
                foreach (var line in lines)
                {
                    var serial = line.Trim();
                    if (!string.IsNullOrEmpty(serial) && IsValidHardwareId(serial))
                    {
                        serials.Add(serial);
                    }
                }
            }
            catch { }
            return serials;
        }

        /// <summary>
        /// 获取主网络适配器MAC地址
        /// </summary>
        private static string GetPrimaryMacAddress()
        {
            return ExecWmic(@"nic where ""NetConnectionStatus=2"" get MACAddress", @"([A-F0-9]{2}:[A-F0-9]{2}:[A-F0-9]{2}:[A-F0-9]{2}:[A-F0-9]{2}:[A-F0-9]{2})");
        }

        /// <summary>
        /// 获取所有网络适配器MAC地址
        /// </summary>
        private static List<string> GetAllMacAddresses()
        {
            var macs = new List<string>();
            try
            {
                var proc = new Process
                {
                    StartInfo = new ProcessStartInfo
                    {
                        FileName = "cmd.exe",
                        Arguments = @"/c wmic nic where ""MACAddress is not null"" get MACAddress",
                        RedirectStandardOutput = true,
                        UseShellExecute = false,
                        CreateNoWindow = true
                    }
                };
                proc.Start();
                var output = proc.StandardOutput.ReadToEnd();
                proc.WaitForExit();

                var matches = Regex.Matches(output, @"([A-F0-9]{2}:[A-F0-9]{2}:[A-F0-9]{2}:[A-F0-9]{2}:[A-F0-9]{2}:[A-F0-9]{2})");
                foreach (Match match in matches)
                {
                    macs.Add(match.Value);
                }
            }
            catch { }
            return macs;
        }

        /// <summary>
        /// 验证硬件ID是否有效
        /// </summary>
        private static bool IsValidHardwareId(string value)
        {
            if (string.IsNullOrEmpty(value))
                return false;

            var normalized = value.Trim();
            if (normalized.Length < 3)
                return false;

            var upper = normalized.ToUpper();
            return !InvalidValues.Any(invalid => upper == invalid.ToUpper());
        }

        /// <summary>
        /// 综合计算设备ID
        /// </summary>
        private static string ComputeDeviceId(HardwareFeatures hardware)
        {
            var parts = new List<string>();

            // 核心硬件（必须参与计算）
            if (hardware.Core.TryGetValue("motherboardUuid", out string mb) && !string.IsNullOrEmpty(mb))
            {
                parts.Add("MB:" + mb);
            }
            if (hardware.Core.TryGetValue("cpuProcessorId", out string cpu) && !string.IsNullOrEmpty(cpu))
            {
                parts.Add("CPU:" + cpu);
            }
            if (hardware.Core.TryGetValue("systemDiskSerial", out string disk) && !string.IsNullOrEmpty(disk))
            {
                parts.Add("DISK:" + disk);
            }
            if (hardware.Core.TryGetValue("primaryMac", out string mac) && !string.IsNullOrEmpty(mac))
            {
                parts.Add("MAC:" + mac);
            }

            // 如果核心硬件缺失，使用辅助硬件作为后备
            if (parts.Count == 0)
            {
                if (hardware.Auxiliary.TryGetValue("cpuModel", out string cpuModel) && !string.IsNullOrEmpty(cpuModel))
                {
                    parts.Add("CPUM:" + cpuModel);
                }
                if (hardware.Auxiliary.TryGetValue("cpuCores", out string cores))
                {
                    parts.Add("CORES:" + cores);
                }
                if (hardware.Auxiliary.TryGetValue("memoryGB", out string mem))
                {
                    parts.Add("MEM:" + mem);
                }
            }

            var combined = string.Join("|", parts);

            using (var md5 = MD5.Create())
            {
                var hash = md5.ComputeHash(Encoding.UTF8.GetBytes(combined));
                return BitConverter.ToString(hash).Replace("-", "").ToLower();
            }
        }

        /// <summary>
        /// 分析硬件变动情况
        /// </summary>
        private static HardwareAnalysis AnalyzeHardwareChange(List<BindingInfo> storedBindings, HardwareFeatures currentHardware)
        {
            int totalFiles = StoragePaths.Length;
            var validBindings = storedBindings.Where(b => b.IsValid).ToList();
            var tamperedFiles = storedBindings.Where(b => b.Tampered).ToList();

            // 状态1: 非首次运行（有绑定记录）但文件缺失
            if (storedBindings.Count > 0 && storedBindings.Count != totalFiles)
            {
                return new HardwareAnalysis
                {
                    IsValid = true,
                    HasChanged = true,
                    TrialExhausted = true,
                    ShouldUpdateStorage = false,
                    Message = "检测到绑定文件缺失，试用额度已用尽",
                    Confidence = "HARDWARE_CHANGED",
                    ChangeDetails = new
                    {
                        expected = storedBindings.Count,
                        found = totalFiles,
                        missing = validBindings.Count
                    }
                };
            }

            // 状态2: 检测到篡改或格式异常
            if (tamperedFiles.Count > 0)
            {
                return new HardwareAnalysis
                {
                    IsValid = true,
                    HasChanged = true,
                    TrialExhausted = true,
                    ShouldUpdateStorage = false,
                    Message = "检测到绑定文件被篡改，试用额度已用尽",
                    Confidence = "HARDWARE_CHANGED",
                    ChangeDetails = new
                    {
                        tampered = tamperedFiles.Count,
                        sources = tamperedFiles.Select(b => b.Source).ToList()
                    }
                };
            }

            // 状态3: 无绑定记录，首次运行
            if (validBindings.Count == 0)
            {
                return new HardwareAnalysis
                {
                    IsValid = true,
                    HasChanged = false,
                    TrialExhausted = false,
                    ShouldUpdateStorage = true,
                    Message = "首次运行，创建设备绑定",
                    Confidence = "NEW_DEVICE",
                    ChangeDetails = null
                };
            }

            // 状态4: 完整验证硬件指纹
            var changedSources = new List<object>();
            bool exactMatch = true;

            foreach (var binding in validBindings)
            {
                if (!IsExactMatch(binding.Hardware, currentHardware))
                {
                    exactMatch = false;
                    changedSources.Add(new
                    {
                        source = binding.Source,
                        stored = binding.Hardware?.Core?.GetValueOrDefault("primaryMac"),
                        current = currentHardware.Core.GetValueOrDefault("primaryMac")
                    });
                }
            }

            if (exactMatch)
            {
                return new HardwareAnalysis
                {
                    IsValid = true,
                    HasChanged = false,
                    TrialExhausted = false,
                    ShouldUpdateStorage = false,
                    Message = "设备验证通过",
                    Confidence = "VERIFIED",
                    ChangeDetails = null
                };
            }

            // 状态5: 硬件不匹配（换机）
            return new HardwareAnalysis
            {
                IsValid = true,
                HasChanged = true,
                TrialExhausted = true,
                ShouldUpdateStorage = false,
                Message = "检测到硬件变动，试用额度已用尽",
                Confidence = "HARDWARE_CHANGED",
                ChangeDetails = new
                {
                    changes = changedSources,
                    storedCount = validBindings.Count,
                    matchedBindings = changedSources.Count
                }
            };
        }

        /// <summary>
        /// 严格匹配硬件特征（核心字段）
        /// </summary>
        private static bool IsExactMatch(HardwareFeatures stored, HardwareFeatures current)
        {
            if (stored == null || stored.Core == null || current == null || current.Core == null)
                return false;

            string[] coreFields = { "motherboardUuid", "cpuProcessorId", "systemDiskSerial", "primaryMac" };

            foreach (var field in coreFields)
            {
                string storedVal = stored.Core.GetValueOrDefault(field);
                string currentVal = current.Core.GetValueOrDefault(field);
                if (!string.IsNullOrEmpty(storedVal) && !string.IsNullOrEmpty(currentVal) && storedVal != currentVal)
                    return false;
            }

            return true;
        }

        /// <summary>
        /// 读取所有存储位置的绑定信息
        /// </summary>
        private static List<BindingInfo> ReadAllBindings()
        {
            var results = new List<BindingInfo>();

            foreach (var getPath in StoragePaths)
            {
                try
                {
                    var path = getPath();
                    if (File.Exists(path))
                    {
                        var encrypted = File.ReadAllText(path);
                        var data = JsonUtility.FromJson<BindingData>(Decrypt(encrypted));

                        if (VerifyBindingIntegrity(data))
                        {
                            results.Add(new BindingInfo
                            {
                                DeviceId = data.DeviceId,
                                Hardware = JsonUtility.FromJson<HardwareFeatures>(data.HardwareJson),
                                IsValid = true,
                                Source = path
                            });
                        }
                        else
                        {
                            results.Add(new BindingInfo
                            {
                                IsValid = false,
                                Source = path,
                                Tampered = true
                            });
                        }
                    }
                }
                catch
                {
                    // 忽略读取错误
                }
            }

            return results;
        }

        /// <summary>
        /// 保存绑定信息到所有存储位置
        /// </summary>
        private static void SaveBinding(string deviceId, HardwareFeatures hardware)
        {
            var data = new BindingData
            {
                Version = "1.0",
                DeviceId = deviceId,
                HardwareJson = JsonUtility.ToJson(hardware),
                CreatedAt = DateTime.UtcNow.ToString("O")
            };

            string checksum = ComputeChecksum(data);
            data.Checksum = checksum;

            foreach (var getPath in StoragePaths)
            {
                try
                {
                    var path = getPath();
                    string dir = Path.GetDirectoryName(path);
                    if (!Directory.Exists(dir))
                    {
                        Directory.CreateDirectory(dir);
                    }

                    string encrypted = Encrypt(JsonUtility.ToJson(data));
                    File.WriteAllText(path, encrypted);
                }
                catch
                {
                    // 忽略写入错误
                }
            }
        }

        /// <summary>
        /// 验证绑定文件完整性
        /// </summary>
        private static bool VerifyBindingIntegrity(BindingData binding)
        {
            if (binding == null || string.IsNullOrEmpty(binding.Checksum))
                return false;

            string savedChecksum = binding.Checksum;
            var dataForChecksum = new BindingData
            {
                Version = binding.Version,
                DeviceId = binding.DeviceId,
                HardwareJson = binding.HardwareJson,
                CreatedAt = binding.CreatedAt
            };

            string computedChecksum = ComputeChecksum(dataForChecksum);
            return computedChecksum == savedChecksum;
        }

        /// <summary>
        /// 计算绑定数据的校验和
        /// </summary>
        private static string ComputeChecksum(BindingData obj)
        {
            // 手动构造确定性的JSON字符串（按字母顺序排列键）
            string json = "{" +
                "\"CreatedAt\":\"" + obj.CreatedAt + "\"," +
                "\"DeviceId\":\"" + obj.DeviceId + "\"," +
                "\"HardwareJson\":" + obj.HardwareJson + "," +
                "\"Version\":\"" + obj.Version + "\"" +
                "}";

            using (var sha256 = SHA256.Create())
            {
                var hash = sha256.ComputeHash(Encoding.UTF8.GetBytes(json));
                return BitConverter.ToString(hash).Replace("-", "").Substring(0, 16).ToLower();
            }
        }

        /// <summary>
        /// 简单XOR加密
        /// </summary>
        private static string Encrypt(string text)
        {
            string key = EncryptKey;
            var result = new StringBuilder();
            for (int i = 0; i < text.Length; i++)
            {
                result.Append((char)(text[i] ^ key[i % key.Length]));
            }
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(result.ToString()));
        }

        /// <summary>
        /// XOR解密
        /// </summary>
        private static string Decrypt(string encrypted)
        {
            try
            {
                string key = EncryptKey;
                var bytes = Convert.FromBase64String(encrypted);
                var text = Encoding.UTF8.GetString(bytes);
                var result = new StringBuilder();
                for (int i = 0; i < text.Length; i++)
                {
                    result.Append((char)(text[i] ^ key[i % key.Length]));
                }
                return result.ToString();
            }
            catch
            {
                return "";
            }
        }

        /// <summary>
        /// 简单的MD5哈希（用于机器特定密钥生成）
        /// </summary>
        private static string SimpleHash(string str)
        {
            using (var md5 = MD5.Create())
            {
                var hash = md5.ComputeHash(Encoding.UTF8.GetBytes(str));
                return BitConverter.ToString(hash).Replace("-", "").Substring(0, 16).ToLower();
            }
        }

        /// <summary>
        /// 生成设备信息对象
        /// </summary>
        public static DeviceInfo GetInfo()
        {
            CacheHardwareFeatures();
            var hardware = GetCachedHardwareFeatures();
            string id = ComputeDeviceId(hardware);

            return new DeviceInfo
            {
                deviceId = id,
                platform = GetNormalizedPlatform(),
                arch = GetNormalizedArch(),
                cpus = SystemInfo.processorCount,
                cpuModel = SystemInfo.processorType,
                unityVersion = Application.unityVersion,
                osVersion = SystemInfo.operatingSystem,
                hwf = GenerateHardwareProof(hardware)
            };
        }

        /// <summary>
        /// 获取标准化的平台类型（兼容服务端）
        /// </summary>
        private static string GetNormalizedPlatform()
        {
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

        /// <summary>
        /// 获取标准化的架构类型（兼容服务端）
        /// </summary>
        private static string GetNormalizedArch()
        {
            string procType = SystemInfo.processorType?.ToLower() ?? "";

            // 检测ARM架构
            if (procType.Contains("arm") || procType.Contains("apple m"))
            {
                return IntPtr.Size == 8 ? "arm64" : "arm";
            }

            // x86/x64 架构
            return IntPtr.Size == 8 ? "x64" : "ia32";
        }

        /// <summary>
        /// 生成硬件证明（用于服务端防伪）
        /// </summary>
        private static string GenerateHardwareProof(HardwareFeatures hardware)
        {
            string deviceId = ComputeDeviceId(hardware);

            using (var sha256 = SHA256.Create())
            {
                var hash = sha256.ComputeHash(Encoding.UTF8.GetBytes(deviceId));
                return BitConverter.ToString(hash).Replace("-", "").Substring(0, 16).ToLower();
            }
        }

        /// <summary>
        /// 使用 HMAC-SHA256 签名设备挑战（不泄露原始 deviceId）
        /// </summary>
        public static string SignChallenge(string challenge, string deviceId)
        {
            // 输入验证：确保 challenge 和 deviceId 都不为空
            if (string.IsNullOrEmpty(challenge) || string.IsNullOrEmpty(deviceId))
            {
                return null;
            }

            var hardware = CollectHardwareFeatures();
            var hwf = GenerateHardwareProof(hardware);
            var secretKey = deviceId + ":" + hwf;

            using (var hmac = new HMACSHA256(Encoding.UTF8.GetBytes(secretKey)))
            {
                var challengeBytes = Encoding.UTF8.GetBytes(challenge);
                var hash = hmac.ComputeHash(challengeBytes);
                return BitConverter.ToString(hash).Replace("-", "").ToLower();
            }
        }

        /// <summary>
        /// 签名试用检查响应
        /// </summary>
        /// <returns>HMAC 签名字符串，格式: challenge:signature</returns>
        public static string SignTrialCheck(string challenge, string deviceId)
        {
            string signature = SignChallenge(challenge, deviceId);
            if (!string.IsNullOrEmpty(signature))
            {
                return challenge + ":" + signature;
            }
            return null;
        }

        /// <summary>
        /// 清除所有绑定（用于重置）
        /// </summary>
        public static void ClearAllBindings()
        {
            foreach (var getPath in StoragePaths)
            {
                try
                {
                    var path = getPath();
                    if (File.Exists(path))
                    {
                        File.Delete(path);
                    }
                }
                catch { }
            }
        }

        #endregion
    }

    /// <summary>
    /// 设备指纹结果
    /// </summary>
    [Serializable]
    public class DeviceFingerprintResult
    {
        public string DeviceId;
        public bool IsValid;
        public bool HasChanged;
        public bool TrialExhausted;
        public string Message;
        public string Confidence;
        public object HardwareChange;
    }

    /// <summary>
    /// 硬件特征
    /// </summary>
    [Serializable]
    public class HardwareFeatures
    {
        public Dictionary<string, string> Core = new Dictionary<string, string>();
        public Dictionary<string, string> Auxiliary = new Dictionary<string, string>();
    }

    /// <summary>
    /// 绑定信息
    /// </summary>
    [Serializable]
    public class BindingInfo
    {
        public string DeviceId;
        public HardwareFeatures Hardware;
        public bool IsValid;
        public bool Tampered;
        public string Source;
    }

    /// <summary>
    /// 绑定数据结构
    /// </summary>
    [Serializable]
    public class BindingData
    {
        public string Version;
        public string DeviceId;
        public string HardwareJson;
        public string CreatedAt;
        public string Checksum;
    }

    /// <summary>
    /// 硬件变动分析结果
    /// </summary>
    public class HardwareAnalysis
    {
        public bool IsValid;
        public bool HasChanged;
        public bool TrialExhausted;
        public bool ShouldUpdateStorage;
        public string Message;
        public string Confidence;
        public object ChangeDetails;
    }
}
