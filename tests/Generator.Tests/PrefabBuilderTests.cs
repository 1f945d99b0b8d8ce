using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace AlraVan.Tests
{
    public class PrefabBuilderTests
    {
        /// <summary>
        /// Props default to 100x40 only when none are given, which is why Sound, Volume and Loading
        /// report size=(100,40). Children are copied into a new list.
        /// </summary>
        private static UUINode Node(string type, string name, UUIProps props = null, params UUINode[] children) =>
            new UUINode { type = type, name = name, props = props ?? new UUIProps { width = 100, height = 40 }, children = new List<UUINode>(children) };

        private static UUIStructure Structure(params UUINode[] children) =>
            new UUIStructure { root = new UUIRoot { children = new List<UUINode>(children) } };

        [Fact]
        public void BuildFromUUI_SavesHierarchyAsPrefab()
        {
            TestEnvironment.NewProject();
            var sprite = TestEnvironment.Png("Assets/Art/logo.png", 64, 64);
            var uui = Structure(
                Node("Sprite", "Logo", new UUIProps { x = 10, y = 20, width = 64, height = 64, spriteFrame = "logo.png" }),
                Node("Label", "Title", new UUIProps { text = "标题", width = 200 }),
                Node("Button", "Ok", new UUIProps { width = 120, height = 40, label = new LabelProps { text = "确定" } }),
                Node("Toggle", "Sound"),
                Node("Slider", "Volume"),
                Node("ProgressBar", "Loading"),
                Node("ScrollView", "List", null, Node("Sprite", "Item", new UUIProps { y = 150, width = 200, height = 80 })),
                Node("Layout", "Row", new UUIProps { type = 1, width = 300, height = 50 }, Node("Sprite", "Cell")));

            // The mapping key has no extension, yet it must match spriteFrame "logo.png".
            var result = new PrefabBuilder().BuildFromUUI(uui, new BuildOptions
            {
                Name = "Main",
                OutputPath = "Assets/Out/Main",
                TextureMappings = new Dictionary<string, string> { { "logo", sprite } }
            });

            Assert.True(result.success);
            // The extension is appended to OutputPath, which is given without it.
            Assert.Equal("Assets/Out/Main.prefab", result.prefabPath);
            // 11 is the root plus 8 top-level nodes plus Item and Cell. Parts the builder adds
            // itself, such as Background, Checkmark, Viewport and Content, are not counted.
            Assert.Equal(11, result.stats.nodesCreated);
            var prefab = File.ReadAllText(result.prefabPath);
            Assert.StartsWith("Main pos=(0,0) size=(100,100) Canvas CanvasScaler GraphicRaycaster\n", prefab);
            Assert.Contains("\n  Logo pos=(10,20) size=(64,64) Image(sprite=logo)\n", prefab);
            // Height stays 0 because props were given without one. The 100x40 default applies only
            // when props are null.
            Assert.Contains("\n  Title pos=(0,0) size=(200,0) Text(\"标题\") ContentSizeFitter\n", prefab);
            // Ok has no sprite, and its fallback colour differs from the Button default seen on
            // Plain in the next test.
            Assert.Contains("\n  Ok pos=(0,0) size=(120,40) Image(color=0.15,0.68,0.38,0.6) Button\n    Text ", prefab);
            Assert.Contains("Text(\"确定\")", prefab);
            Assert.Contains("\n  Sound pos=(0,0) size=(100,40) Toggle\n    Background ", prefab);
            Assert.Contains("\n      Checkmark ", prefab);
            Assert.Contains("\n  Volume pos=(0,0) size=(100,40) Slider\n    Background ", prefab);
            Assert.Contains("\n    Handle Slide Area ", prefab);
            Assert.Contains("\n  Loading pos=(0,0) size=(100,40) Slider\n    Background ", prefab);
            Assert.Contains("\n  List pos=(0,0) size=(100,40) Mask Image(color=0.3,0.3,0.3,0.3) ScrollRect\n    Viewport ", prefab);
            Assert.Contains("\n      Content ", prefab);
            // 滚动视图的子节点留在该节点下，位置照描述
            Assert.Contains("\n    Item pos=(0,150) size=(200,80) ", prefab);
            Assert.Contains("\n  Row pos=(0,0) size=(300,50) HorizontalLayoutGroup\n    Cell ", prefab);
            // 进度条去掉了滑块区域
            Assert.Equal(2, prefab.Split("Handle Slide Area").Length);
        }

        [Fact]
        public void BuildFromUUI_SpriteFromMappingOrFallbackColour()
        {
            TestEnvironment.NewProject();
            var sprite = TestEnvironment.Png("Assets/Art/bg.png", 8, 8);
            var uui = Structure(
                Node("Sprite", "Background", new UUIProps { spriteFrame = "bg.png", color = "#FF000080" }),
                Node("Sprite", "btn_close", new UUIProps { spriteFrame = "missing.png", color = "#00FF00" }),
                Node("Button", "Plain"),
                Node("Sprite", "Plain2"));

            // No Name or OutputPath is given, so the test reads the built tree from rootNode
            // instead of from a file.
            var result = new PrefabBuilder().BuildFromUUI(uui, new BuildOptions
            {
                TextureMappings = new Dictionary<string, string> { { "bg", sprite } }
            });

            var root = result.rootNode.transform;
            var found = root.Find("Background").GetComponent<Image>();
            Assert.Equal("bg", found.sprite.name);
            // Eight-digit colours carry alpha last: 0x80 is 128, giving alpha 128/255.
            Assert.Equal(new Color(1, 0, 0, 128 / 255f), found.color);
            // 找不到切图时忽略给定颜色：先按名称推断语义色，再按类型取默认色
            Assert.Equal(new Color(0.91f, 0.30f, 0.24f, 0.6f), root.Find("btn_close").GetComponent<Image>().color);
            // Plain and Plain2 have no spriteFrame and no colour, so each gets the default for its
            // type.
            Assert.Equal(new Color(0.29f, 0.56f, 0.85f, 0.6f), root.Find("Plain").GetComponent<Image>().color);
            Assert.Equal(new Color(0.5f, 0.5f, 0.5f, 0.4f), root.Find("Plain2").GetComponent<Image>().color);
        }

        [Fact]
        public void BuildFromUUI_ToggleLabelStartsRightOfTheBox()
        {
            TestEnvironment.NewProject();
            var uui = Structure(Node("Toggle", "Sound", new UUIProps { width = 40, height = 40, label = new LabelProps { text = "Sound" } }));

            var result = new PrefabBuilder().BuildFromUUI(uui, new BuildOptions { OutputPath = "Assets/Out/Main" });

            // 标签拉伸锚定在开关上：左边距开关左边缘 40 + 10，右边距右边缘 150
            Assert.Contains("\n    Label pos=(100,0) size=(100,0) Text(\"Sound\")\n", File.ReadAllText(result.prefabPath));
        }

        [Fact]
        public void BuildFromUUI_ButtonHoverColourBecomesHighlighted()
        {
            TestEnvironment.NewProject();
            // The props go through UuiToLocal first. A hoverColor with transition COLOR ends up as
            // the highlighted colour, and a six-digit colour gives alpha 1.
            var uui = UUIAdapter.UuiToLocal(Structure(Node("Button", "Ok", new UUIProps { transition = "COLOR", hoverColor = "#FF0000" })));

            var result = new PrefabBuilder().BuildFromUUI(uui, new BuildOptions());

            var colors = result.rootNode.transform.Find("Ok").GetComponent<Button>().colors;
            Assert.Equal(new Color(1, 0, 0), colors.highlightedColor);
        }

        [Fact]
        public void BuildFromUUI_NullRootOrFailedSaveFailsWithRecordedError()
        {
            // A structure with no root fails before anything is written, so this call needs no
            // project directory.
            var result = new PrefabBuilder().BuildFromUUI(new UUIStructure(), new BuildOptions());

            Assert.False(result.success);
            // Exactly one error is recorded, in the "build" phase.
            Assert.Equal("build", Assert.Single(result.stats.errors).phase);
            Assert.Contains("root", result.stats.errors[0].message);

            // 预制体路径上已有同名目录，保存失败
            TestEnvironment.NewProject();
            Directory.CreateDirectory("Assets/Out/Main.prefab");
            result = new PrefabBuilder().BuildFromUUI(Structure(Node("Sprite", "Logo")), new BuildOptions { OutputPath = "Assets/Out/Main" });

            Assert.False(result.success);
            // The save error names the output path.
            Assert.Contains("Assets/Out/Main", Assert.Single(result.stats.errors).message);
        }
    }
}
