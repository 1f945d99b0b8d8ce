// Unity 编辑器宿主示例（stand-in for the Unity Editor host）：只做 Unity 的部分。
// 找到 [MenuItem] 方法并调用，然后对每组参数 `type 标签 文本` 或 `click 标签`
// 转交输入并执行一次 OnGUI，输出即窗口所显示的内容。当前目录即 Unity 工程（其下有 Assets/）。
using System;
using System.Linq;
using System.Reflection;
using UnityEditor;

namespace AlraVan.EditorHost
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            // Only the first static method with [MenuItem] in the Config assembly runs, and First
            // throws if there is none.
            var menuMethod = typeof(Config).Assembly.GetTypes()
                .SelectMany(t => t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
                .First(m => m.GetCustomAttribute<MenuItem>() != null);
            Console.WriteLine($"[EditorHost] 菜单 {menuMethod.GetCustomAttribute<MenuItem>().menuItem}");
            menuMethod.Invoke(null, null);

            var window = EditorWindow.focusedWindow;
            try
            {
                GUIHost.Repaint(window);
                for (int i = 0; i < args.Length;)
                {
                    // A command that lacks its arguments, or an unknown word, ends the run with
                    // exit code 2.
                    if (args[i] == "type" && i + 2 < args.Length)
                    {
                        GUIHost.Type(args[i + 1], args[i + 2]);
                        i += 3;
                    }
                    else if (args[i] == "click" && i + 1 < args.Length)
                    {
                        GUIHost.Click(args[i + 1]);
                        i += 2;
                    }
                    else
                    {
                        Console.Error.WriteLine("用法: EditorHost [type 标签 文本 | click 标签]...");
                        return 2;
                    }
                    // Each command gets its own OnGUI pass, which clears the input afterwards.
                    GUIHost.Repaint(window);
                }
                return 0;
            }
            finally
            {
                // This also runs on the usage error and on any exception.
                window.Close();
            }
        }
    }
}
