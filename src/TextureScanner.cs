/*
 * Collects image files under a directory into TextureFileInfo records and looks textures up by
 * name. The walk is depth-first with a depth limit and a shared cap on the number of results. Each
 * accepted file gets its header-read dimensions and a path relative to the scan root, and any name
 * starting with a dot, file or folder, is skipped.
 */
using System.IO;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace AlraVan
{
    public static class TextureScanner
    {
        public static List<TextureFileInfo> ScanDirectory(
            string directory, int maxDepth = Config.MAX_SCAN_DEPTH, int maxFiles = Config.MAX_TEXTURE_FILES)
        {
            var results = new List<TextureFileInfo>();

            if (!Directory.Exists(directory))
            {
                Debug.LogWarning($"[TextureScanner] 目录不存在: {directory}");
                return results;
            }

            WalkDirectory(directory, 0, maxDepth, maxFiles, "", results);
            return results;
        }

        private static void WalkDirectory(
            string currentDir, int depth, int maxDepth, int maxFiles,
            string relativeBase, List<TextureFileInfo> results)
        {
            // The root is depth 0, so maxDepth 2 reads the root, its subfolders and their
            // subfolders. This count check and the one inside the loop keep the list from growing
            // past maxFiles.
            if (depth > maxDepth || results.Count >= maxFiles) return;

            try
            {
                // Entries are taken in the order the file system returns them, so which files
                // survive the cap depends on that order.
                var entries = Directory.GetFileSystemEntries(currentDir);
                foreach (var entry in entries)
                {
                    if (results.Count >= maxFiles) break;

                    var name = Path.GetFileName(entry);
                    if (name.StartsWith(".")) continue;

                    var relPath = string.IsNullOrEmpty(relativeBase)
                        ? name
                        : Path.Combine(relativeBase, name);

                    if (Directory.Exists(entry))
                    {
                        WalkDirectory(entry, depth + 1, maxDepth, maxFiles, relPath, results);
                    }
                    else if (File.Exists(entry))
                    {
                        var ext = Path.GetExtension(entry).ToLower();
                        if (Config.SUPPORTED_IMAGE_EXTENSIONS.Contains(ext))
                        {
                            var dims = ImageSizeReader.GetDimensions(entry);
                            results.Add(new TextureFileInfo
                            {
                                fullPath = entry,
                                relativePath = relPath,
                                fileName = name,
                                width = dims.x,
                                height = dims.y,
                                selected = true
                            });
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                // An unreadable directory is logged and its remaining entries dropped, while files
                // already added and sibling directories still count.
                Debug.LogWarning($"[TextureScanner] 无法访问目录 {currentDir}: {ex.Message}");
            }
        }

        public static TextureFileInfo FindTextureByName(List<TextureFileInfo> textures, string name)
        {
            if (textures == null || string.IsNullOrEmpty(name))
                return null;

            var exactMatch = textures.FirstOrDefault(
                t => Path.GetFileNameWithoutExtension(t.fileName)
                    .Equals(name, System.StringComparison.OrdinalIgnoreCase));
            if (exactMatch != null) return exactMatch;

            // Exact base-name matches win. Otherwise the first file name containing the text
            // anywhere, extension included, is returned, so hero finds hero_idle.png.
            return textures.FirstOrDefault(
                t => t.fileName.IndexOf(name, System.StringComparison.OrdinalIgnoreCase) >= 0);
        }
    }
}
