// Unity 编辑器替身（stand-in for the Unity Editor）：不是 Unity 本体，只提供 src/ 调用到的成员。
// 当前目录即 Unity 工程根目录（其下有 Assets/）。
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.UI;

namespace UnityEditor
{
    /// <summary>
    /// 值保存在用户主目录下的文件中，跨次运行保留
    /// </summary>
    public static class EditorPrefs
    {
        private static string FilePath => Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".unity_editorprefs.json");

        private static Dictionary<string, string> Load() => File.Exists(FilePath)
            ? JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(FilePath))
            : new Dictionary<string, string>();

        private static void Save(Dictionary<string, string> values) =>
            File.WriteAllText(FilePath, JsonConvert.SerializeObject(values));

        public static string GetString(string key, string defaultValue = "") =>
            Load().TryGetValue(key, out var value) ? value : defaultValue;

        public static void SetString(string key, string value)
        {
            var values = Load();
            values[key] = value;
            Save(values);
        }

        public static void DeleteKey(string key)
        {
            var values = Load();
            if (values.Remove(key)) Save(values);
        }
    }

    public enum ImportAssetOptions { Default = 0, ForceUpdate = 1 }

    public static class AssetDatabase
    {
        private static readonly string[] FontExtensions = { ".ttf", ".otf" };

        /// <summary>
        /// 路径上有文件时返回以文件名命名的 T
        /// </summary>
        public static T LoadAssetAtPath<T>(string assetPath) where T : UnityEngine.Object, new() =>
            File.Exists(assetPath) ? new T { name = Path.GetFileNameWithoutExtension(assetPath) } : null;

        /// <summary>
        /// 只支持 "t:Font"：查找 Assets/ 下的字体文件
        /// </summary>
        public static string[] FindAssets(string filter)
        {
            // Any filter other than "t:Font" gives an empty array here, while Unity's FindAssets
            // also accepts names, labels and other types.
            if (filter != "t:Font" || !Directory.Exists("Assets")) return new string[0];
            return Directory.GetFiles("Assets", "*.*", SearchOption.AllDirectories)
                .Where(f => FontExtensions.Contains(Path.GetExtension(f).ToLowerInvariant()))
                .Select(f => Guid(f.Replace('\\', '/')))
                .ToArray();
        }

        private static readonly Dictionary<string, string> _guidToPath = new Dictionary<string, string>();

        private static string Guid(string path)
        {
            var guid = Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(path))).ToLowerInvariant();
            _guidToPath[guid] = path;
            return guid;
        }

        public static string GUIDToAssetPath(string guid) => _guidToPath.TryGetValue(guid, out var path) ? path : "";

        /// <summary>
        /// Refresh does nothing in this stub, whereas Unity imports new and changed files under
        /// Assets.
        /// </summary>
        public static void Refresh(ImportAssetOptions options = ImportAssetOptions.Default) { }
    }

    public class AssetImporter : UnityEngine.Object
    {
        private static readonly string[] ImageExtensions = { ".png", ".jpg", ".jpeg", ".gif", ".webp", ".bmp" };

        /// <summary>
        /// 图片文件给出 TextureImporter，其余为 null
        /// </summary>
        public static AssetImporter GetAtPath(string path) =>
            File.Exists(path) && ImageExtensions.Contains(Path.GetExtension(path).ToLowerInvariant())
                ? new TextureImporter()
                : null;

        /// <summary>
        /// This body is empty here, while Unity writes the importer settings and reimports the
        /// asset.
        /// </summary>
        public void SaveAndReimport() { }
    }

    public enum TextureImporterType { Default = 0, Sprite = 8 }
    public enum SpriteImportMode { None = 0, Single = 1, Multiple = 2 }

    public class TextureImporter : AssetImporter
    {
        public TextureImporterType textureType;
        public SpriteImportMode spriteImportMode;
        public bool mipmapEnabled = true;
        public FilterMode filterMode = FilterMode.Bilinear;
    }

    public static class PrefabUtility
    {
        /// <summary>
        /// 以文本写出层级：每个 GameObject 一行，按深度缩进，含名称、位置尺寸与组件。
        /// 写入失败时像 Unity 一样记录错误并返回 null
        /// </summary>
        public static GameObject SaveAsPrefabAsset(GameObject root, string assetPath)
        {
            var sb = new StringBuilder();
            WriteNode(root, 0, sb);
            try
            {
                File.WriteAllText(assetPath, sb.ToString());
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
            {
                Debug.LogError($"无法保存预制体 {assetPath}: {e.Message}");
                return null;
            }
            return root;
        }

        public static UnityEngine.Object InstantiatePrefab(UnityEngine.Object assetComponentOrGameObject) =>
            new GameObject(assetComponentOrGameObject.name);

        private static void WriteNode(GameObject go, int depth, StringBuilder sb)
        {
            var rect = (RectTransform)go.transform;
            sb.Append(' ', depth * 2).Append(go.name)
              .Append(string.Format(CultureInfo.InvariantCulture, " pos=({0},{1}) size=({2},{3})",
                  rect.anchoredPosition.x, rect.anchoredPosition.y, rect.sizeDelta.x, rect.sizeDelta.y));
            foreach (var component in go.GetComponents<Component>().Skip(1))
                sb.Append(' ').Append(Describe(component));
            sb.Append('\n');
            for (int i = 0; i < rect.childCount; i++)
                WriteNode(rect.GetChild(i).gameObject, depth + 1, sb);
        }

        private static string Describe(Component component)
        {
            switch (component)
            {
                case Image image when image.sprite != null:
                    return $"Image(sprite={image.sprite.name})";
                case Image image:
                    return string.Format(CultureInfo.InvariantCulture, "Image(color={0:0.##},{1:0.##},{2:0.##},{3:0.##})",
                        image.color.r, image.color.g, image.color.b, image.color.a);
                case Text text:
                    return $"Text(\"{text.text}\")";
                default:
                    return component.GetType().Name;
            }
        }
    }
}
