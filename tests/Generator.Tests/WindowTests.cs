using System;
using System.IO;
using UnityEditor;
using Xunit;

namespace AlraVan.Tests
{
    public class WindowTests
    {
        /// <summary>
        /// 经由宿主示例打开窗口并转交输入，返回窗口的输出
        /// </summary>
        private static string Host(params string[] args)
        {
            // Window output goes to Console.Out, which is process-wide. The finally restores it
            // even when the assertion on Main fails.
            var output = new StringWriter();
            var console = Console.Out;
            Console.SetOut(output);
            try
            {
                // Each call is a fresh Main run. Only state the host persists, such as the
                // sign-in, carries over to the next call.
                Assert.Equal(0, EditorHost.Program.Main(args));
            }
            finally
            {
                Console.SetOut(console);
            }
            return output.ToString();
        }

        [Fact]
        public void SignUpSignInAndGenerateInBothModes()
        {
            var project = TestEnvironment.NewProject();
            // A random address keeps runs from colliding in the shared stub server.
            var email = "w" + Guid.NewGuid().ToString("N").Substring(0, 10) + "@qq.com";
            Host("type", "邮箱", email, "click", "发送注册验证码");
            // The code is read back from the stub server rather than from mail.
            var code = TestEnvironment.Server.LastCode(email, "register");
            var signedUp = Host("type", "邮箱", email, "type", "密码", "secret123", "type", "验证码", code, "click", "注册");
            Assert.Contains($"[Info] 已登录: {email}", signedUp);
            Host("click", "退出登录");
            var signedIn = Host("type", "邮箱", email, "type", "密码", "secret123", "click", "登录");
            Assert.Contains($"[Info] 已登录: {email}", signedIn);

            // Ten points, and each generation spends one: 9 remain after this run and 8 after the
            // second.
            TestEnvironment.Server.SetPlan(email, "starter", 10);
            var design = TestEnvironment.Png(Path.Combine(project, "input", "home.png"), 400, 300);
            TestEnvironment.Png(Path.Combine(project, "input", "slices", "btn_start.png"), 120, 40);
            TestEnvironment.Png(Path.Combine(project, "input", "common", "icon_close.png"), 20, 20);

            var universal = Host("type", "设计图", design,
                "type", "专用切图目录", Path.Combine(project, "input", "slices"),
                "type", "公共切图目录", Path.Combine(project, "input", "common"), "click", "生成");

            Assert.Contains($"用户: {email}", universal);
            // 3 nodes are the root plus one per slice, btn_start and icon_close. The prefab is
            // named after the design file.
            Assert.Contains("[Info] 已生成预制体: Assets/AlraVan_Generated/Prefabs/home.prefab，创建节点 3 个，剩余点数 9", universal);
            var prefab = File.ReadAllText("Assets/AlraVan_Generated/Prefabs/home.prefab");
            Assert.StartsWith("home pos=(0,0) size=(100,100) Canvas", prefab);
            Assert.Contains("\n  btn_start pos=(-140,0) size=(120,40) Image(sprite=btn_start)\n", prefab);
            Assert.Contains("\n  icon_close pos=(-70,0) size=(20,20) Image(sprite=icon_close)\n", prefab);
            // Slices are copied to Textures, and common slices to Textures/Common.
            Assert.True(File.Exists("Assets/AlraVan_Generated/Textures/btn_start.png"));
            Assert.True(File.Exists("Assets/AlraVan_Generated/Textures/Common/icon_close.png"));

            // Renaming the design changes the prefab name to shop.
            File.Move(design, Path.Combine(project, "input", "shop.png"));
            var native = Host("type", "分析模式", "UnityNative", "type", "设计图", Path.Combine(project, "input", "shop.png"),
                "type", "专用切图目录", Path.Combine(project, "input", "slices"), "click", "生成");

            // No common directory is given this time, so only Root and btn_start are created: 2
            // nodes.
            Assert.Contains("[Info] 已生成预制体: Assets/AlraVan_Generated/Prefabs/shop.prefab，创建节点 2 个，剩余点数 8", native);
            var unityPrefab = File.ReadAllText("Assets/AlraVan_Generated/Prefabs/shop.prefab");
            // In UnityNative mode the root takes the design size 400x300 instead of 100x100.
            Assert.StartsWith("Root pos=(0,0) size=(400,300) Canvas CanvasScaler GraphicRaycaster\n", unityPrefab);
            Assert.Contains("\n  btn_start pos=(-140,0) size=(120,40) Image(sprite=btn_start)\n", unityPrefab);
        }

        [Fact]
        public void UserWithoutAccount_IsShownTrialRefusalOnGenerate()
        {
            var project = TestEnvironment.NewProject();
            // Deleting the saved token makes this run start signed out, whatever earlier tests
            // left behind.
            EditorPrefs.DeleteKey("alravan_token");
            var design = TestEnvironment.Png(Path.Combine(project, "design.png"), 200, 100);

            var output = Host("type", "设计图", design, "click", "生成");

            Assert.Contains("授权: 试用额度已用完", output);
            Assert.Contains("[Error] 试用额度已用完", output);
            // A refused run creates no prefab folder.
            Assert.False(Directory.Exists("Assets/AlraVan_Generated/Prefabs"));
        }
    }
}
