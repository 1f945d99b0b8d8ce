using System;
using System.Collections.Generic;
using Xunit;

namespace AlraVan.Tests
{
    public class UUIAdapterTests
    {
        [Fact]
        public void UuiToLocal_CopiesPropsByTypeWithDefaults()
        {
            var uui = new UUIStructure
            {
                version = null,
                root = new UUIRoot
                {
                    type = "Canvas",
                    props = new UUIProps { width = 800, height = 600, spriteFrame = "ignored" },
                    children = new List<UUINode>
                    {
                        new UUINode { type = "Sprite", props = new UUIProps { x = 5, spriteFrame = "bg", color = null, type = 1 } },
                        new UUINode { type = "Label", name = "Title", props = new UUIProps { text = null, fontSize = 0, lineHeight = 1.5f } },
                        null,
                        new UUINode { type = "Button", props = new UUIProps { label = new LabelProps { text = "OK", fontSize = 0, color = null }, transition = null, interactable = false } },
                        new UUINode { type = "Toggle", props = new UUIProps { label = new LabelProps { text = "开", fontSize = 30 } } },
                        new UUINode { type = "Mystery", props = new UUIProps { x = 1, y = 2, width = 3, height = 4, text = "dropped" } },
                        new UUINode { props = null, children = new List<UUINode> { new UUINode { type = "Layout", props = new UUIProps { type = 3, spacingX = 4 } } } }
                    }
                }
            };

            var local = UUIAdapter.UuiToLocal(uui);

            // A missing version defaults to "1.0.0".
            Assert.Equal("1.0.0", local.version);
            // The root keeps its size but not its spriteFrame.
            Assert.Null(local.root.props.spriteFrame);
            Assert.Equal(800, local.root.props.width);
            var c = local.root.children;
            // The null child is dropped, so seven entries become six.
            Assert.Equal(6, c.Count);
            // An unnamed node takes its type as its name, and a null colour becomes "#FFFFFF".
            Assert.Equal(("Sprite", "bg", "#FFFFFF", 1, 5f), (c[0].name, c[0].props.spriteFrame, c[0].props.color, c[0].props.type, c[0].props.x));
            // Null text becomes empty and fontSize 0 becomes 24. lineHeight is kept.
            Assert.Equal(("", 24, 1.5f), (c[1].props.text, c[1].props.fontSize, c[1].props.lineHeight));
            // The Button label gets the same defaults, and a null transition becomes "SCALE".
            // interactable false is kept rather than reset.
            Assert.Equal(("OK", 24, "#FFFFFF", "SCALE", false), (c[2].props.label.text, c[2].props.label.fontSize, c[2].props.label.color, c[2].props.transition, c[2].props.interactable));
            Assert.Equal(("开", 24, "#FFFFFF"), (c[3].props.label.text, c[3].props.label.fontSize, c[3].props.label.color));
            // For an unknown type, only position and size are copied.
            Assert.Equal((1f, 2f, 3f, 4f, (string)null), (c[4].props.x, c[4].props.y, c[4].props.width, c[4].props.height, c[4].props.text));
            // A node with no type and null props becomes "Node", and its children are still
            // converted.
            Assert.Equal(("Node", "Node"), (c[5].type, c[5].name));
            Assert.Equal((3, 4f), (c[5].children[0].props.type, c[5].children[0].props.spacingX));
        }

        [Fact]
        public void UuiToLocal_CarriesRotationAndScaleToTheBuilder()
        {
            TestEnvironment.NewProject();
            var star = new UUINode { type = "Sprite", name = "Star", props = new UUIProps { width = 10, height = 10, rotation = 90, scaleX = -1, scaleY = 2 } };
            var uui = new UUIStructure { root = new UUIRoot { props = new UUIProps { rotation = 45 }, children = new List<UUINode> { star } } };

            var local = UUIAdapter.UuiToLocal(uui);
            var built = new PrefabBuilder().BuildFromUUI(local, new BuildOptions()).rootNode.transform.Find("Star");

            Assert.Equal(45, local.root.props.rotation);
            // The builder applies rotation as the z Euler angle and keeps a negative scale.
            Assert.Equal((90f, -1f, 2f), (built.localRotation.eulerAngles.z, built.localScale.x, built.localScale.y));
        }

        [Fact]
        public void UuiToLocal_NullInputThrows()
        {
            // Assert.Throws matches the exact type, so a subclass of Exception would fail. Both a
            // null structure and a null root must throw.
            Assert.Throws<Exception>(() => UUIAdapter.UuiToLocal(null));
            Assert.Throws<Exception>(() => UUIAdapter.UuiToLocal(new UUIStructure()));
        }

        [Fact]
        public void LocalToUui_NullGivesNullAndUuiIsReturnedAsIs()
        {
            Assert.Null(UUIAdapter.LocalToUui(null));

            var uui = new UUIStructure { root = new UUIRoot { props = new UUIProps() } };
            // A root with props comes back as the same instance. The next root has none and is
            // converted.
            Assert.Same(uui, UUIAdapter.LocalToUui(uui));

            var child = new UUINode { type = "Sprite" };
            var local = new UUIStructure { version = null, root = new UUIRoot { type = null, name = null, children = new List<UUINode> { child, null } } };
            var converted = UUIAdapter.LocalToUui(local);
            // The same defaults as UuiToLocal: version "1.0.0", type and name "Node".
            Assert.Equal(("1.0.0", "Node", "Node"), (converted.version, converted.root.type, converted.root.name));
            // Children are not copied, and unlike UuiToLocal a null child is kept.
            Assert.Same(child, converted.root.children[0]);
            Assert.Null(converted.root.children[1]);
        }
    }
}
