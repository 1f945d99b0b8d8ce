// Unity 编辑器 GUI 替身（stand-in for Unity's editor GUI）：不是 Unity 本体。
// 作为替身宿主，它接收用户输入（按标签在输入框中键入文本、按标签点击按钮），交给下一次 OnGUI；
// OnGUI 画出的每个标签和提示框都以一行写到标准输出。
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace UnityEngine
{
    public class ScriptableObject : Object { }

    public static class GUILayout
    {
        public static bool Button(string text)
        {
            Console.WriteLine($"[{text}]");
            return UnityEditor.GUIHost.TakeClick(text);
        }
    }
}

namespace UnityEditor
{
    public class EditorWindow : ScriptableObject
    {
        public static EditorWindow focusedWindow { get; private set; }

        /// <summary>
        /// 与 Unity 一样：已打开则返回该窗口，否则创建并调用其 OnEnable
        /// </summary>
        public static T GetWindow<T>(string title = null) where T : EditorWindow, new()
        {
            // Unity returns any open window of type T and focuses it, but this stub reuses only
            // the focused one.
            if (focusedWindow is T open) return open;
            var window = new T { name = title ?? typeof(T).Name };
            focusedWindow = window;
            Invoke(window, "OnEnable");
            return window;
        }

        /// <summary>
        /// Here Close only clears focusedWindow, whereas Unity closes and destroys the window.
        /// </summary>
        public void Close()
        {
            if (focusedWindow == this) focusedWindow = null;
        }

        internal static void Invoke(EditorWindow window, string method) =>
            window.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(window, null);
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class MenuItem : Attribute
    {
        public string menuItem;
        public MenuItem(string itemName) { menuItem = itemName; }
    }

    public enum MessageType { None, Info, Warning, Error }

    /// <summary>
    /// 替身宿主的输入：键入的文本与点击的按钮都交给下一次 OnGUI
    /// </summary>
    public static class GUIHost
    {
        private static readonly Dictionary<string, string> _typed = new Dictionary<string, string>();
        private static string _clicked;

        public static void Type(string label, string text) => _typed[label] = text;

        public static void Click(string label) => _clicked = label;

        /// <summary>
        /// 执行一次 OnGUI，之后清空本次输入
        /// </summary>
        public static void Repaint(EditorWindow window)
        {
            Console.WriteLine($"--- {window.name} ---");
            try { EditorWindow.Invoke(window, "OnGUI"); }
            finally { _typed.Clear(); _clicked = null; }
        }

        internal static string Field(string label, string text) => _typed.TryGetValue(label, out var typed) ? typed : text;

        internal static bool TakeClick(string label)
        {
            if (_clicked != label) return false;
            _clicked = null;
            return true;
        }
    }

    public static class EditorGUILayout
    {
        public static void LabelField(string label) => Console.WriteLine(label);

        public static void LabelField(string label, string label2) => Console.WriteLine($"{label}: {label2}");

        public static string TextField(string label, string text)
        {
            text = GUIHost.Field(label, text);
            Console.WriteLine($"{label}: {text}");
            return text;
        }

        public static string PasswordField(string label, string password)
        {
            password = GUIHost.Field(label, password);
            Console.WriteLine($"{label}: {new string('*', password?.Length ?? 0)}");
            return password;
        }

        public static Enum EnumPopup(string label, Enum selected)
        {
            var typed = GUIHost.Field(label, null);
            if (typed != null) selected = (Enum)Enum.Parse(selected.GetType(), typed);
            Console.WriteLine($"{label}: {selected}");
            return selected;
        }

        public static void HelpBox(string message, MessageType type) => Console.WriteLine($"[{type}] {message}");
    }
}
