/*
 * Brings a folder of shared UI images into the project, reusing an existing project image with the
 * same base name and identical content, and otherwise copying the file into a Common subfolder of
 * the texture path. ProcessCommonTextures indexes existing images first, then passes each shared
 * file to ProcessSingleTexture, which records the chosen asset path per base name and updates
 * counters in one shared ProcessResult. When at least one file was copied, the asset database is
 * refreshed and every mapped path is set up as a single sprite. assetsTexturePath is combined with
 * the current directory, so the process must run from the project root.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using UnityEditor;
using UnityEngine;

namespace AlraVan
{
    /// <summary>
    /// 公共切图处理器
    /// 
    /// 处理公共切图的逻辑：
    /// 1. 扫描公共切图文件夹
    /// 2. 根据图片名称匹配Assets下的已有图片
    /// 3. 哈希值相同则使用已有图片
    /// 4. 不重复的图片拷贝到Common目录
    /// </summary>
    public class CommonTextureProcessor
    {
        /// <summary>
        /// Compared with the lower-cased extension, so ".PNG" and ".Png" also match.
        /// </summary>
        private static readonly string[] ImageExtensions = new[] { ".png", ".jpg", ".jpeg", ".gif", ".webp", ".bmp" };

        /// <summary>
        /// 处理公共切图
        /// </summary>
        public ProcessResult ProcessCommonTextures(
            string commonFolderPath,
            string assetsTexturePath,
            Action<string> logger = null)
        {
            var result = new ProcessResult();

            if (string.IsNullOrEmpty(commonFolderPath) || !Directory.Exists(commonFolderPath))
            {
                logger?.Invoke($"[CommonTextureProcessor] 公共切图文件夹不存在: {commonFolderPath}");
                // A null, empty or missing source folder returns a result with all counts at zero
                // and creates nothing.
                return result;
            }

            logger?.Invoke($"[CommonTextureProcessor] 开始处理公共切图: {commonFolderPath}");

            // 确保Common目录存在
            var commonDir = Path.Combine(assetsTexturePath, "Common");
            var fullCommonDir = Path.Combine(Directory.GetCurrentDirectory(), commonDir);
            if (!Directory.Exists(fullCommonDir))
            {
                // Created before scanning, so the folder exists even when no file ends up copied.
                Directory.CreateDirectory(fullCommonDir);
                logger?.Invoke($"[CommonTextureProcessor] 创建Common目录: {commonDir}");
            }

            // 扫描公共切图文件夹
            var commonFiles = Directory.GetFiles(commonFolderPath, "*.*", SearchOption.AllDirectories)
                .Where(f => ImageExtensions.Contains(Path.GetExtension(f).ToLower()))
                .ToList();

            result.TotalFiles = commonFiles.Count;
            logger?.Invoke($"[CommonTextureProcessor] 找到 {commonFiles.Count} 个公共切图文件");

            // 收集Assets下所有已有图片（按文件名索引）
            var existingTextures = ScanExistingTextures(assetsTexturePath);
            logger?.Invoke($"[CommonTextureProcessor] Assets下已有 {existingTextures.Count} 个图片文件");

            // 处理每个公共切图
            foreach (var commonFile in commonFiles)
            {
                try
                {
                    ProcessSingleTexture(
                        commonFile,
                        assetsTexturePath,
                        fullCommonDir,
                        existingTextures,
                        result,
                        logger);
                }
                catch (Exception ex)
                {
                    logger?.Invoke($"[CommonTextureProcessor] 处理文件失败: {commonFile} - {ex.Message}");
                    // A failure on one file counts as skipped and the loop goes on to the next.
                    result.SkippedFiles++;
                }
            }

            // 刷新AssetDatabase，确保新文件可用
            if (result.CopiedToCommon > 0)
            {
                // Runs only when something was copied; the import settings then go to every mapped
                // path, reused existing images included, and are skipped entirely when everything
                // was reused.
                AssetDatabase.Refresh(ImportAssetOptions.ForceUpdate);
                
                // 设置 Sprite 导入参数
                SetSpritesImportSettings(result.TextureMappings.Values, logger);
            }

            logger?.Invoke($"[CommonTextureProcessor] 处理完成 - 总计:{result.TotalFiles}, " +
                          $"使用已有:{result.UsedExistingFiles}, " +
                          $"拷贝到Common:{result.CopiedToCommon}, " +
                          $"跳过:{result.SkippedFiles}");

            return result;
        }

        private Dictionary<string, List<string>> ScanExistingTextures(string assetsTexturePath)
        {
            // Keys are base names without extension, compared ignoring case, and a key can hold
            // several paths from different folders.
            var result = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);

            var fullAssetsDir = Path.Combine(Directory.GetCurrentDirectory(), assetsTexturePath);
            if (!Directory.Exists(fullAssetsDir))
            {
                return result;
            }

            // 递归扫描所有图片（排除Common子目录）
            var files = Directory.GetFiles(fullAssetsDir, "*.*", SearchOption.AllDirectories)
                .Where(f => ImageExtensions.Contains(Path.GetExtension(f).ToLower()))
                .Where(f => !f.Contains($"{Path.DirectorySeparatorChar}Common{Path.DirectorySeparatorChar}"))
                .ToList();

            // Any directory named exactly Common, at any depth, is left out, so earlier copies in
            // Common never count as matches and are overwritten on a rerun.
            foreach (var file in files)
            {
                // Example: with the project at /proj, /proj/Assets/UI/icon.png is indexed under
                // "icon" as "Assets/UI/icon.png".
                var fileName = Path.GetFileNameWithoutExtension(file);

                // 转换为相对路径（相对于项目根目录）
                var relativePath = file.Substring(Directory.GetCurrentDirectory().Length)
                    .TrimStart(Path.DirectorySeparatorChar, '/')
                    .Replace("\\", "/");

                if (!result.ContainsKey(fileName))
                {
                    result[fileName] = new List<string>();
                }

                result[fileName].Add(relativePath);
            }

            return result;
        }

        /// <summary>
        /// 处理单个公共切图
        /// </summary>
        private void ProcessSingleTexture(
            string commonFile,
            string assetsTexturePath,
            string fullCommonDir,
            Dictionary<string, List<string>> existingTextures,
            ProcessResult result,
            Action<string> logger)
        {
            var fileName = Path.GetFileNameWithoutExtension(commonFile);
            var extension = Path.GetExtension(commonFile);

            // 检查是否已存在同名文件
            if (existingTextures.TryGetValue(fileName, out var existingPaths))
            {
                // 找哈希值匹配的已有文件
                bool foundIdentical = false;

                foreach (var existingPath in existingPaths)
                {
                    var fullExistingPath = Path.Combine(Directory.GetCurrentDirectory(), existingPath);
                    // True maps the name to that path and stops; false records a conflict and
                    // tries the next candidate; null does neither. Example: candidates A
                    // (different) then B (identical) give one conflict for A and a mapping to B.
                    var isIdentical = FileHashUtil.AreFilesIdentical(commonFile, fullExistingPath);

                    if (isIdentical == true)
                    {
                        // 哈希一致，使用已有文件
                        result.TextureMappings[fileName] = existingPath;
                        result.UsedExistingFiles++;
                        foundIdentical = true;
                        logger?.Invoke($"  ✓ 使用已有文件: {fileName} -> {existingPath}");
                        break;
                    }
                    else if (isIdentical == false)
                    {
                        result.ConflictFiles.Add($"{fileName} ({commonFile} vs {existingPath})");
                    }
                }

                if (foundIdentical)
                {
                    return; // 已使用已有文件，不需要拷贝
                }
            }

            // 拷贝到Common目录
            var destFileName = fileName + extension;
            // Shared files with the same base name, from different subfolders or with different
            // extensions, share one mapping key, so the last one processed owns it.
            var destPath = Path.Combine(fullCommonDir, destFileName);
            // Uses forward slashes because this project-relative form is what TextureMappings
            // stores and the importer lookup receives.
            var assetsPath = Path.Combine(assetsTexturePath, "Common", destFileName).Replace("\\", "/");

            // Overwrite is on, so an existing file of the same name in Common is replaced.
            File.Copy(commonFile, destPath, true);
            
            result.TextureMappings[fileName] = assetsPath;
            result.CopiedToCommon++;
            
            logger?.Invoke($"  ✓ 拷贝到Common: {fileName} -> {assetsPath}");
        }

        public void SetSpritesImportSettings(IEnumerable<string> assetPaths, Action<string> logger)
        {
            foreach (var assetPath in assetPaths)
            {
                try
                {
                    // Paths that are not textures, or not yet imported, yield no importer and are
                    // passed over without a log.
                    var importer = AssetImporter.GetAtPath(assetPath) as TextureImporter;
                    if (importer != null)
                    {
                        importer.textureType = TextureImporterType.Sprite;
                        importer.spriteImportMode = SpriteImportMode.Single;
                        importer.mipmapEnabled = false;
                        importer.filterMode = FilterMode.Bilinear;
                        // Each asset is saved and reimported on its own, one file at a time.
                        importer.SaveAndReimport();
                    }
                }
                catch (Exception ex)
                {
                    logger?.Invoke($"[CommonTextureProcessor] 设置Sprite导入失败: {assetPath} - {ex.Message}");
                }
            }
        }

        /// <summary>
        /// 公共切图处理结果
        /// </summary>
        public class ProcessResult
        {
            /// <summary>
            /// 总文件数
            /// </summary>
            public int TotalFiles { get; set; }

            /// <summary>
            /// 使用已有文件数
            /// </summary>
            public int UsedExistingFiles { get; set; }

            /// <summary>
            /// 拷贝到Common目录的文件数
            /// </summary>
            public int CopiedToCommon { get; set; }

            /// <summary>
            /// 跳过的文件数
            /// </summary>
            public int SkippedFiles { get; set; }

            /// <summary>
            /// 纹理映射表（文件名 -> Assets路径）
            /// </summary>
            public Dictionary<string, string> TextureMappings { get; set; } = new Dictionary<string, string>();

            /// <summary>
            /// 存在冲突的文件列表
            /// </summary>
            public List<string> ConflictFiles { get; set; } = new List<string>();
        }
    }
}
