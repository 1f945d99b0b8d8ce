using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace AlraVan.Tests
{
    public class UnityPrefabBuilderTests
    {
        private static UnityComponent Component(string type, UnityComponentProps props = null) =>
            new UnityComponent { type = type, props = props };

        /// <summary>
        /// components may be null for nodes that have none.
        /// </summary>
        private static UnityPrefabNode Node(string name, UnityComponent[] components, params UnityPrefabNode[] children) =>
            new UnityPrefabNode { name = name, components = components, children = children };

        [Fact]
        public void BuildFromUnityPrefab_BuildsAndWiresTree()
        {
            TestEnvironment.NewProject();
            var sprite = TestEnvironment.Png("Assets/Art/btn.png", 80, 30);
            var stretched = Node("Panel", null);
            stretched.rectTransform = new UnityRectTransform { stretch = new UnityStretch { left = 10, right = 20, top = 5, bottom = -3 } };
            var root = Node("Root", new[] { Component("Canvas"), Component("CanvasScaler"), Component("GraphicRaycaster") },
                Node("Play", new[] { Component("Button"), Component("Image", new UnityComponentProps { sprite = "btn.png" }) }),
                stretched,
                new UnityPrefabNode { name = "Card", prefab = "Card" },
                Node("Sound", new[] { Component("Toggle", new UnityComponentProps { isOn = true }) },
                    Node("Background", new[] { Component("Image") }, Node("Checkmark", new[] { Component("Image") }))),
                Node("List", new[] { Component("ScrollRect") },
                    Node("Viewport", null, Node("Content", null))));

            // Here OutputPath already ends in .prefab and is used as given.
            var result = new UnityPrefabBuilder().BuildFromUnityPrefab(root, new BuildOptions
            {
                OutputPath = "Assets/Out/Root.prefab",
                TextureMappings = new Dictionary<string, string> { { "btn", sprite } }
            });

            Assert.True(result.success);
            // 10 = Root, Play, Panel, Card, Sound, Background, Checkmark, List, Viewport, Content.
            // The placeholder standing for Card counts as a node.
            Assert.Equal(10, result.stats.nodesCreated);
            Assert.True(File.Exists("Assets/Out/Root.prefab"));
            var tree = result.rootNode.transform;

            // Image 先于 Button 创建，Button 以它为目标图形，不再另加回退 Image
            var play = tree.Find("Play").gameObject;
            var image = play.GetComponent<Image>();
            Assert.Equal("btn", image.sprite.name);
            Assert.Same(image, play.GetComponent<Button>().targetGraphic);
            Assert.Equal(new[] { typeof(RectTransform), typeof(Image), typeof(Button) }, play.GetComponents<Component>().Select(c => c.GetType()));

            var panel = (RectTransform)tree.Find("Panel");
            Assert.Equal(Vector2.zero, panel.anchorMin);
            Assert.Equal(Vector2.one, panel.anchorMax);
            // Stretch anchors fill the parent. offsetMin.x is left (10), and offsetMax negates
            // right and top: (-20, -5).
            Assert.Equal(new Vector2(10, 0), panel.offsetMin);
            Assert.Equal(new Vector2(-20, -5), panel.offsetMax);

            // A node that references another prefab becomes a named placeholder with a
            // half-transparent image, plus a warning in the "prefab" phase.
            var placeholder = tree.Find("[Prefab:Card]");
            Assert.Equal(new Color(1f, 0f, 1f, 0.5f), placeholder.GetComponent<Image>().color);
            Assert.Contains(result.stats.warnings, w => w.phase == "prefab");

            var sound = tree.Find("Sound");
            var toggle = sound.GetComponent<Toggle>();
            Assert.True(toggle.isOn);
            // Toggle graphics are wired by child name: Background is the target, and its Checkmark
            // child is the check graphic.
            Assert.Same(sound.Find("Background").GetComponent<Image>(), toggle.targetGraphic);
            Assert.Same(sound.Find("Background").Find("Checkmark").GetComponent<Image>(), toggle.graphic);

            var list = tree.Find("List");
            var scroll = list.GetComponent<ScrollRect>();
            // viewport and content come from the Viewport and Content children, and Viewport gets
            // a Mask although none was listed.
            Assert.Same(list.Find("Viewport"), scroll.viewport);
            Assert.Same(list.Find("Viewport").Find("Content"), scroll.content);
            Assert.NotNull(list.Find("Viewport").GetComponent<Mask>());
        }

        [Fact]
        public void BuildFromUnityPrefab_FailedSaveFailsWithRecordedError()
        {
            TestEnvironment.NewProject();
            Directory.CreateDirectory("Assets/Out/Root.prefab");

            // A directory at the prefab path makes the save fail, and the single error names that
            // path.
            var result = new UnityPrefabBuilder().BuildFromUnityPrefab(Node("Root", null), new BuildOptions { OutputPath = "Assets/Out/Root.prefab" });

            Assert.False(result.success);
            Assert.Contains("Assets/Out/Root.prefab", Assert.Single(result.stats.errors).message);
        }

        [Fact]
        public void BuildFromUnityPrefab_FindsNestedSpriteByNameWithoutMappings()
        {
            TestEnvironment.NewProject();
            TestEnvironment.Png("Assets/AlraVan_Generated/Textures/icons/star.png", 16, 16);
            // Without mappings, the sprite path is looked up under
            // Assets/AlraVan_Generated/Textures, subfolder included. The sprite takes the file
            // name without extension.
            var root = Node("Root", null, Node("Star", new[] { Component("Image", new UnityComponentProps { sprite = "icons/star.png" }) }));

            var result = new UnityPrefabBuilder().BuildFromUnityPrefab(root, new BuildOptions { OutputPath = "Assets/Out/Root.prefab" });

            // The ?. lets a missed lookup fail the assertion instead of throwing.
            Assert.Equal("star", result.rootNode.transform.Find("Star").GetComponent<Image>().sprite?.name);
        }
    }
}
