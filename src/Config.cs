using System;
using UnityEngine;

namespace AlraVan
{
    /// <summary>
    /// AlraVan 全局配置
    /// 服务器地址、额度常量等统一管理
    /// </summary>
    public static class Config
    {
        // 服务器地址 - 生产环境使用 HTTP 服务器（环境变量 GENERATOR_SERVER_URL 可覆盖）
        public static readonly string SERVER_URL = Environment.GetEnvironmentVariable("GENERATOR_SERVER_URL") ?? "http://203.0.113.10:3000";

        // 试用额度（与服务端保持一致）
        public const int MAX_TRIAL_COUNT = 10;

        // 请求超时（秒）
        public const int REQUEST_TIMEOUT = 300;

        // 默认字体
        public const string DEFAULT_FONT = "Arial";

        // 输出文件夹
        public const string OUTPUT_FOLDER = "Assets/AlraVan_Generated";

        // 资源路径限制
        public const int MAX_SCAN_DEPTH = 5;              // 递归扫描最大深度
        public const int MAX_TEXTURE_FILES = 200;         // 纹理文件数量限制
        public const int MAX_ANALYZE_FILES = 50;          // 分析文件数量限制

        // 默认设计稿尺寸
        public const int DEFAULT_DESIGN_WIDTH = 1280;    // 默认设计稿宽度
        public const int DEFAULT_DESIGN_HEIGHT = 720;    // 默认设计稿高度

        /// <summary>
        /// 当前插件版本（从 package.json 读取）
        /// </summary>
        public static string Version
        {
            get
            {
                if (_version != null)
                    return _version;

                try
                {
                    var packageJsonPath = FindPackageJsonPath();
                    if (System.IO.File.Exists(packageJsonPath))
                    {
                        var json = System.IO.File.ReadAllText(packageJsonPath);
                        var packageInfo = JsonUtility.FromJson<PackageInfo>(json);
                        _version = packageInfo?.version ?? "0.0.0";
                    }
                    else
                    {
                        _version = "0.0.0";
                    }
                }
                catch
                {
                    _version = "0.0.0";
                }

                return _version;
            }
        }

        // 缓存版本号
        private static string _version;

        [Serializable]
        private class PackageInfo
        {
            public string version;
        }

        /// <summary>
        /// 查找 package.json 路径
        /// </summary>
        private static string FindPackageJsonPath()
        {
            var paths = new[]
            {
                System.IO.Path.Combine("Packages", "com.alravan.generator", "package.json"),
                GetRelativePackageJsonPath()
            };

            foreach (var path in paths)
            {
                if (System.IO.File.Exists(path))
                    return System.IO.Path.GetFullPath(path);
            }

            return null;
        }

        /// <summary>
        /// 获取相对路径（从当前目录向上查找）
        /// </summary>
        private static string GetRelativePackageJsonPath()
        {
            var currentDir = new System.IO.DirectoryInfo(System.IO.Directory.GetCurrentDirectory());

            // 逐层向上查找
            for (int i = 0; i < MAX_SCAN_DEPTH && currentDir != null; i++)
            {
                var packageJsonPath = System.IO.Path.Combine(currentDir.FullName, "package.json");
                if (System.IO.File.Exists(packageJsonPath))
                    return packageJsonPath;

                currentDir = currentDir.Parent;
            }

            return null;
        }

        // 支持的图片扩展名
        public static readonly string[] SUPPORTED_IMAGE_EXTENSIONS =
        {
            ".png", ".jpg", ".jpeg", ".webp"
        };
    }
}
