// Unity 引擎替身（stand-in for Unity）：不是 Unity 本体，只提供 src/ 调用到的成员，
// 行为取能让项目代码运行的最简形式。
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    /// <summary>
    /// 所有 Unity 对象的基类
    /// </summary>
    public class Object
    {
        public virtual string name { get; set; }

        /// <summary>
        /// GameObject 从父节点摘除；组件从其 GameObject 摘除
        /// </summary>
        public static void DestroyImmediate(Object obj)
        {
            // Unlike Unity, which destroys the object and a GameObject's children, this only
            // detaches it, so the object stays usable afterwards.
            if (obj is GameObject go) go.transform.SetParent(null, false);
            else if (obj is Component c) c.gameObject.RemoveComponent(c);
        }
    }

    /// <summary>
    /// 游戏对象：名称、组件列表，以及作为 transform 的 RectTransform
    /// </summary>
    public class GameObject : Object
    {
        private readonly List<Component> _components = new List<Component>();

        public GameObject() : this("New Game Object") { }

        public GameObject(string name)
        {
            this.name = name;
            // Every object starts with a RectTransform as its first component, unlike Unity, where
            // a new GameObject gets a plain Transform.
            AttachComponent(new RectTransform());
        }

        public Transform transform => (Transform)_components[0];

        public T AddComponent<T>() where T : Component, new()
        {
            if (typeof(T) == typeof(RectTransform) || typeof(T) == typeof(Transform)) return (T)(Component)transform;
            return AttachComponent(new T());
        }

        public T GetComponent<T>() where T : Component => _components.OfType<T>().FirstOrDefault();

        public T[] GetComponents<T>() where T : Component => _components.OfType<T>().ToArray();

        internal void RemoveComponent(Component c) => _components.Remove(c);

        private T AttachComponent<T>(T component) where T : Component
        {
            component.gameObject = this;
            _components.Add(component);
            return component;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }
        public T GetComponent<T>() where T : Component => gameObject.GetComponent<T>();
    }

    public class Behaviour : Component { }

    public class Transform : Component
    {
        private readonly List<Transform> _children = new List<Transform>();
        public Transform parent { get; private set; }
        public Quaternion localRotation = Quaternion.identity;
        public Vector3 localScale = new Vector3(1, 1, 1);
        public int childCount => _children.Count;
        public Transform GetChild(int index) => _children[index];

        /// <summary>
        /// worldPositionStays is ignored here, while Unity adjusts local position, rotation and
        /// scale to keep the world pose when it is true.
        /// </summary>
        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            parent?._children.Remove(this);
            parent = newParent;
            newParent?._children.Add(this);
        }

        /// <summary>
        /// 只查找直接子节点
        /// </summary>
        public Transform Find(string childName) => _children.FirstOrDefault(c => c.name == childName);
    }

    public class RectTransform : Transform
    {
        public Vector2 anchoredPosition;
        public Vector2 sizeDelta = new Vector2(100, 100);
        public Vector2 anchorMin = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMax = new Vector2(0.5f, 0.5f);
        public Vector2 pivot = new Vector2(0.5f, 0.5f);

        /// <summary>
        /// 与 Unity 相同，左下与右上偏移由 anchoredPosition、sizeDelta 与 pivot 得出；
        /// 设置一个偏移时另一个保持不变
        /// </summary>
        public Vector2 offsetMin
        {
            get => new Vector2(anchoredPosition.x - sizeDelta.x * pivot.x, anchoredPosition.y - sizeDelta.y * pivot.y);
            set => SetOffsets(value, offsetMax);
        }

        public Vector2 offsetMax
        {
            get => new Vector2(offsetMin.x + sizeDelta.x, offsetMin.y + sizeDelta.y);
            set => SetOffsets(offsetMin, value);
        }

        /// <summary>
        /// Unity puts x and y at -pivot times size, e.g. -50 for a 100 width and 0.5 pivot; this
        /// stub always gives 0.
        /// </summary>
        public Rect rect => new Rect(0, 0, sizeDelta.x, sizeDelta.y);

        private void SetOffsets(Vector2 min, Vector2 max)
        {
            sizeDelta = new Vector2(max.x - min.x, max.y - min.y);
            anchoredPosition = new Vector2(min.x + sizeDelta.x * pivot.x, min.y + sizeDelta.y * pivot.y);
        }
    }

    public struct Rect
    {
        public float x, y, width, height;
        public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
    }

    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
        public static Vector2 zero => new Vector2(0, 0);
        public static Vector2 one => new Vector2(1, 1);
        /// <summary>
        /// Exact float comparison here, unlike Unity, whose == on Vector2, Vector4 and Color is
        /// approximate.
        /// </summary>
        public static bool operator ==(Vector2 a, Vector2 b) => a.x == b.x && a.y == b.y;
        public static bool operator !=(Vector2 a, Vector2 b) => !(a == b);
        public override bool Equals(object o) => o is Vector2 v && v == this;
        public override int GetHashCode() => HashCode.Combine(x, y);
        public override string ToString() => $"({x}, {y})";
    }

    public struct Vector2Int
    {
        public int x, y;
        public Vector2Int(int x, int y) { this.x = x; this.y = y; }
        public static Vector2Int zero => new Vector2Int(0, 0);
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
    }

    public struct Vector4
    {
        public float x, y, z, w;
        public static Vector4 zero => new Vector4();
        public static bool operator ==(Vector4 a, Vector4 b) => a.x == b.x && a.y == b.y && a.z == b.z && a.w == b.w;
        public static bool operator !=(Vector4 a, Vector4 b) => !(a == b);
        public override bool Equals(object o) => o is Vector4 v && v == this;
        public override int GetHashCode() => HashCode.Combine(x, y, z, w);
    }

    /// <summary>
    /// 只保存绕 Z 轴的欧拉角
    /// </summary>
    public struct Quaternion
    {
        public Vector3 eulerAngles;
        public static Quaternion identity => new Quaternion();
        public static Quaternion Euler(float x, float y, float z) => new Quaternion { eulerAngles = new Vector3(x, y, z) };
    }

    public struct Color
    {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a = 1f) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public static Color white => new Color(1, 1, 1, 1);
        public static Color black => new Color(0, 0, 0, 1);
        public static Color clear => new Color(0, 0, 0, 0);
        public static bool operator ==(Color x, Color y) => x.r == y.r && x.g == y.g && x.b == y.b && x.a == y.a;
        public static bool operator !=(Color x, Color y) => !(x == y);
        public override bool Equals(object o) => o is Color c && c == this;
        public override int GetHashCode() => HashCode.Combine(r, g, b, a);
        public override string ToString() => $"RGBA({r:F3}, {g:F3}, {b:F3}, {a:F3})";
    }

    public static class ColorUtility
    {
        /// <summary>
        /// 读取 #RGB、#RRGGBB 与 #RRGGBBAA
        /// </summary>
        public static bool TryParseHtmlString(string htmlString, out Color color)
        {
            color = Color.white;
            if (string.IsNullOrEmpty(htmlString) || htmlString[0] != '#') return false;
            var hex = htmlString.Substring(1);
            if (hex.Length == 3) hex = string.Concat(hex.Select(ch => new string(ch, 2)));
            if ((hex.Length != 6 && hex.Length != 8) || !uint.TryParse(hex, System.Globalization.NumberStyles.HexNumber, null, out _))
                return false;
            float Channel(int i) => Convert.ToByte(hex.Substring(i * 2, 2), 16) / 255f;
            color = new Color(Channel(0), Channel(1), Channel(2), hex.Length == 8 ? Channel(3) : 1f);
            return true;
        }
    }

    public static class Mathf
    {
        public static float Max(float a, float b) => Math.Max(a, b);
        /// <summary>
        /// Math.Clamp throws when min exceeds max, whereas Unity's Mathf.Clamp does not throw.
        /// </summary>
        public static float Clamp(float value, float min, float max) => Math.Clamp(value, min, max);
        public static float Clamp01(float value) => Math.Clamp(value, 0f, 1f);
    }

    public class Sprite : Object
    {
        public Vector4 border;
    }

    public class Font : Object { }

    public enum FilterMode { Point, Bilinear, Trilinear }
    public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }
    public enum FontStyle { Normal, Bold, Italic, BoldAndItalic }
    public enum HorizontalWrapMode { Wrap, Overflow }
    public enum VerticalWrapMode { Truncate, Overflow }

    public enum TextAnchor
    {
        UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight
    }

    public enum RuntimePlatform { OSXEditor = 0, WindowsEditor = 7, LinuxEditor = 16 }

    public class RectOffset
    {
        public int left, right, top, bottom;
        public RectOffset(int left, int right, int top, int bottom) { this.left = left; this.right = right; this.top = top; this.bottom = bottom; }
    }

    public class Canvas : Behaviour
    {
        public RenderMode renderMode;
        public int sortingOrder;
    }

    public static class Resources
    {
        public static T GetBuiltinResource<T>(string path) where T : Object, new() => new T { name = Path.GetFileNameWithoutExtension(path) };
    }

    /// <summary>
    /// Debug 输出到控制台（标准错误）
    /// </summary>
    public static class Debug
    {
        public static void Log(object message) => Console.Error.WriteLine(message);
        public static void LogWarning(object message) => Console.Error.WriteLine("[Warning] " + message);
        public static void LogError(object message) => Console.Error.WriteLine("[Error] " + message);
    }

    /// <summary>
    /// 报告本机信息
    /// </summary>
    public static class Application
    {
        public static string unityVersion => "2022.3-stub";

        public static RuntimePlatform platform =>
            OperatingSystem.IsWindows() ? RuntimePlatform.WindowsEditor
            : OperatingSystem.IsMacOS() ? RuntimePlatform.OSXEditor
            : RuntimePlatform.LinuxEditor;
    }

    public static class SystemInfo
    {
        public static int processorCount => Environment.ProcessorCount;
        public static string processorType => RuntimeInformation.ProcessArchitecture.ToString();
        public static int systemMemorySize => (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / (1024 * 1024));
        public static string operatingSystem => RuntimeInformation.OSDescription;
        public static string deviceUniqueIdentifier => Environment.MachineName;
    }

    /// <summary>
    /// 交给 Newtonsoft.Json 处理；与 Unity 一样只读写公共字段，JSON 中缺失的字段保持初始值
    /// </summary>
    public static class JsonUtility
    {
        private static readonly JsonSerializerSettings Settings = new JsonSerializerSettings
        {
            ContractResolver = new PublicFieldsResolver()
        };

        public static string ToJson(object obj) => JsonConvert.SerializeObject(obj, Settings);

        public static T FromJson<T>(string json) => JsonConvert.DeserializeObject<T>(json, Settings);

        private class PublicFieldsResolver : DefaultContractResolver
        {
            protected override List<MemberInfo> GetSerializableMembers(Type objectType) =>
                objectType.GetFields(BindingFlags.Public | BindingFlags.Instance).Cast<MemberInfo>().ToList();
        }
    }
}
