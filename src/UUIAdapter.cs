/*
 * Converts a tree of UI nodes between the incoming web format and the local format, in both
 * directions. UuiToLocal checks the input, then ConvertNode builds a new root and ConvertChildNode
 * walks every level of children below it. Each new node gets its position, size, rotation and
 * scale, and then ApplyTypeSpecificProps copies the fields chosen by the node's type string and
 * fills defaults. LocalToUui goes the other way but shallowly: it may return its input unchanged,
 * and otherwise rewraps only the root. The class is static and holds no state, so calls need no
 * order.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace AlraVan
{
    /// <summary>
    /// UUI 格式适配器
    /// 将 Web 端设计的 UUIStructure（Cocos Creator 格式）转换为 Unity 本地格式
    /// </summary>
    public static class UUIAdapter
    {
        /// <summary>
        /// 将 UUI 转换为本地 Unity 格式
        /// </summary>
        public static UUIStructure UuiToLocal(UUIStructure uui, Dictionary<string, object> meta = null)
        {
            // A null structure or a structure without a root is rejected here, before any node is
            // built, so ConvertNode is never given a null root from this path.
            if (uui == null || uui.root == null)
            {
                // The error is logged and then thrown, so a caller sees it twice: once in the
                // Unity console and once as the exception.
                Debug.LogError("[UUIAdapter] 无效的 UUI 数据");
                throw new Exception("无效的 UUI 数据");
            }

            // The result is a new structure. A missing version becomes "1.0.0", and the warnings
            // are assigned from the input as they are.
            return new UUIStructure
            {
                version = uui.version ?? "1.0.0",
                root = ConvertNode(uui.root),
                warnings = uui.warnings
            };
        }

        /// <summary>
        /// 转换 UUI 节点为 Unity 本地节点
        /// </summary>
        private static UUIRoot ConvertNode(UUIRoot uuiNode)
        {
            // This null guard cannot trigger when called from UuiToLocal, which has already
            // rejected a null root.
            if (uuiNode == null) return null;

            // A node without props is read through an empty UUIProps, so the copies below read
            // that object's default values and never dereference null.
            var props = uuiNode.props ?? new UUIProps();
            
            // The name falls back first to the type and then to "Node". For example, a node with
            // type "Button" and no name gets the name "Button".
            var localNode = new UUIRoot
            {
                type = uuiNode.type ?? "Node",
                name = uuiNode.name ?? uuiNode.type ?? "Node",
                props = new UUIProps
                {
                    x = props.x,
                    y = props.y,
                    width = props.width,
                    height = props.height,
                    rotation = props.rotation,
                    scaleX = props.scaleX,
                    scaleY = props.scaleY
                },
                children = new List<UUINode>()
            };

            // 根据节点类型转换属性
            ApplyTypeSpecificProps(localNode.props, props, uuiNode.type);

            // 递归转换子节点
            if (uuiNode.children != null && uuiNode.children.Count > 0)
            {
                // The root is a UUIRoot but its children are UUINode, so every level below the
                // root goes through ConvertChildNode and not back through this method.
                foreach (var child in uuiNode.children)
                {
                    // Null entries are dropped instead of copied, so the output list can be
                    // shorter than the input list. A non-null child always produces a non-null
                    // converted node.
                    if (child != null)
                    {
                        localNode.children.Add(ConvertChildNode(child));
                    }
                }
            }

            // The returned node is new, and so is its props object, so later edits to it do not
            // reach the input's props object.
            return localNode;
        }

        /// <summary>
        /// 转换子节点
        /// </summary>
        private static UUINode ConvertChildNode(UUINode uuiNode)
        {
            // Null children are already filtered out by both callers, so in this class this guard
            // does not trigger.
            if (uuiNode == null) return null;

            var props = uuiNode.props ?? new UUIProps();
            
            // Same field rules as the root conversion: only position, size, rotation and scale are
            // copied up front, and everything else depends on the type switch below.
            var localNode = new UUINode
            {
                type = uuiNode.type ?? "Node",
                name = uuiNode.name ?? uuiNode.type ?? "Node",
                props = new UUIProps
                {
                    x = props.x,
                    y = props.y,
                    width = props.width,
                    height = props.height,
                    rotation = props.rotation,
                    scaleX = props.scaleX,
                    scaleY = props.scaleY
                },
                children = new List<UUINode>()
            };

            // 根据节点类型转换属性
            ApplyTypeSpecificProps(localNode.props, props, uuiNode.type);

            // 递归转换子节点
            if (uuiNode.children != null && uuiNode.children.Count > 0)
            {
                foreach (var child in uuiNode.children)
                {
                    if (child != null)
                    {
                        // Recursion depth equals the tree depth. Each level builds a fresh node
                        // and props object in the same way as the level above.
                        localNode.children.Add(ConvertChildNode(child));
                    }
                }
            }

            return localNode;
        }

        /// <summary>
        /// 根据节点类型应用特定属性
        /// </summary>
        private static void ApplyTypeSpecificProps(UUIProps target, UUIProps source, string type)
        {
            // The match is exact and case-sensitive. An unknown type, "Node", "Container" or a
            // null type keeps only position, size, rotation and scale, and all other props are
            // discarded.
            switch (type)
            {
                // Sprite keeps its image and display fields. Only color gets a default, white,
                // when it is missing.
                case "Sprite":
                    target.spriteFrame = source.spriteFrame;
                    target.color = source.color ?? "#FFFFFF";
                    // 图片显示模式
                    target.type = source.type;
                    target.sizeMode = source.sizeMode;
                    target.trim = source.trim;
                    target.grayscale = source.grayscale;
                    break;

                case "Label":
                    target.text = source.text ?? "";
                    // A font size of zero or below counts as unset. For example, 0 or -3 becomes
                    // 24, while 18 stays 18.
                    target.fontSize = source.fontSize > 0 ? source.fontSize : 24;
                    target.color = source.color ?? "#FFFFFF";
                    // Both alignments default to "center". The line height, overflow and wrap
                    // fields are copied without defaults.
                    target.align = source.align ?? "center";
                    target.verticalAlign = source.verticalAlign ?? "center";
                    // 文本样式
                    target.lineHeight = source.lineHeight;
                    target.overflow = source.overflow;
                    target.enableWrapText = source.enableWrapText;
                    break;

                case "Button":
                    target.spriteFrame = source.spriteFrame;
                    target.color = source.color ?? "#FFFFFF";
                    // The button label is rebuilt from only its text, size and color, each with
                    // its own default, so any other label fields are dropped. With no source
                    // label, the target label is not set.
                    if (source.label != null)
                    {
                        target.label = new LabelProps
                        {
                            text = source.label.text ?? "",
                            fontSize = source.label.fontSize > 0 ? source.label.fontSize : 24,
                            color = source.label.color ?? "#FFFFFF"
                        };
                    }
                    // 交互状态
                    target.transition = source.transition ?? "SCALE";
                    // Unlike the color and transition fields, interactable and the timing and
                    // state colors are copied without defaults.
                    target.interactable = source.interactable;
                    target.duration = source.duration;
                    target.zoomScale = source.zoomScale;
                    target.normalColor = source.normalColor;
                    target.pressedColor = source.pressedColor;
                    target.hoverColor = source.hoverColor;
                    target.disabledColor = source.disabledColor;
                    break;

                // EditBox uses the same font-size rule as Label, and empty-string defaults for
                // placeholder and text.
                case "EditBox":
                    target.spriteFrame = source.spriteFrame;
                    target.placeholder = source.placeholder ?? "";
                    target.text = source.text ?? "";
                    target.fontSize = source.fontSize > 0 ? source.fontSize : 24;
                    // 编辑框属性
                    target.maxLength = source.maxLength;
                    target.inputFlag = source.inputFlag;
                    target.inputMode = source.inputMode;
                    target.returnType = source.returnType;
                    target.enabled = source.enabled;
                    break;

                case "Toggle":
                    target.isChecked = source.isChecked;
                    target.spriteFrame = source.spriteFrame;
                    target.checkMarkSprite = source.checkMarkSprite;
                    // For a toggle, only the label's text is carried over, and it defaults to "".
                    // The label's size and color are not set.
                    if (source.label != null)
                    {
                        target.label = new LabelProps
                        {
                            text = source.label.text ?? ""
                        };
                    }
                    break;

                // Slider and ProgressBar both copy progress with no clamping or default, so a
                // value outside any expected range passes through unchanged.
                case "Slider":
                    target.progress = source.progress;
                    target.direction = source.direction;
                    target.barSprite = source.barSprite;
                    target.handleSprite = source.handleSprite;
                    break;

                case "ProgressBar":
                    target.progress = source.progress;
                    target.barSprite = source.barSprite;
                    target.bgSprite = source.bgSprite;
                    // 进度条模式
                    target.mode = source.mode;
                    target.totalLength = source.totalLength;
                    target.reverse = source.reverse;
                    break;

                // ScrollView copies both scroll axes. PageView below copies only the horizontal
                // one, plus its page count.
                case "ScrollView":
                    target.horizontal = source.horizontal;
                    target.vertical = source.vertical;
                    // 滚动视图属性
                    target.inertia = source.inertia;
                    target.brake = source.brake;
                    target.elastic = source.elastic;
                    target.bounceDuration = source.bounceDuration;
                    break;

                case "PageView":
                    target.horizontal = source.horizontal;
                    target.pageCount = source.pageCount;
                    // 页面视图属性
                    target.inertia = source.inertia;
                    target.elastic = source.elastic;
                    target.bounceDuration = source.bounceDuration;
                    target.sizeMode = source.sizeMode;
                    break;

                // Layout copies the combined padding and each side's padding as separate fields,
                // and does not derive one from the other.
                case "Layout":
                    target.type = source.type;
                    target.spacingX = source.spacingX;
                    target.spacingY = source.spacingY;
                    // Layout 完整属性
                    target.resizeMode = source.resizeMode;
                    target.padding = source.padding;
                    target.paddingLeft = source.paddingLeft;
                    target.paddingRight = source.paddingRight;
                    target.paddingTop = source.paddingTop;
                    target.paddingBottom = source.paddingBottom;
                    target.startAxis = source.startAxis;
                    target.verticalDirection = source.verticalDirection;
                    target.horizontalDirection = source.horizontalDirection;
                    target.affectedByScale = source.affectedByScale;
                    break;

                // Dropdown, Tab and RichText are matched here even though they are not members of
                // UINodeType, because the switch compares the raw type string.
                case "Dropdown":
                    target.spriteFrame = source.spriteFrame;
                    target.placeholder = source.placeholder ?? "";
                    target.options = source.options;
                    break;

                case "Tab":
                    target.tabLabels = source.tabLabels;
                    target.activeTabIndex = source.activeTabIndex;
                    // Tab is the only case that defaults tabPosition, to "top". The active index
                    // is copied as it is.
                    target.tabPosition = source.tabPosition ?? "top";
                    break;

                case "RichText":
                    target.text = source.text ?? "";
                    // RichText uses the same font-size rule as Label, but it has no color or
                    // vertical alignment fields.
                    target.fontSize = source.fontSize > 0 ? source.fontSize : 24;
                    // 富文本属性
                    target.lineHeight = source.lineHeight;
                    target.maxWidth = source.maxWidth;
                    target.horizontalAlign = source.horizontalAlign;
                    target.handleTouchEvent = source.handleTouchEvent;
                    break;
            }
        }

        /// <summary>
        /// 将本地 Unity 格式转换为 UUI 格式（用于保存/分享）
        /// </summary>
        public static UUIStructure LocalToUui(UUIStructure local)
        {
            // Unlike UuiToLocal, a null input here returns null instead of throwing.
            if (local == null) return null;

            // 如果已经是 UUI 格式（有 version 且 root.props 存在），直接返回
            if (!string.IsNullOrEmpty(local.version) && local.root?.props != null)
            {
                // The same instance is returned here, not a copy, so changes the caller makes to
                // the result also change the input.
                return local;
            }

            // 转换为 UUI 格式
            return new UUIStructure
            {
                version = local.version ?? "1.0.0",
                root = ConvertToUuiNode(local.root),
                warnings = local.warnings
            };
        }

        /// <summary>
        /// Only the root node is rebuilt: its props object is reused, not cloned, so the input root
        /// and the output root share it.
        /// </summary>
        private static UUIRoot ConvertToUuiNode(UUIRoot localNode)
        {
            if (localNode == null) return null;

            var uuiNode = new UUIRoot
            {
                type = localNode.type ?? "Node",
                name = localNode.name ?? localNode.type ?? "Node",
                props = localNode.props,
                children = new List<UUINode>()
            };

            // 复制子节点
            if (localNode.children != null)
            {
                // The children are added as the same objects, with no recursion and no null
                // filtering, so every node below the root is shared with the input tree.
                foreach (var child in localNode.children)
                {
                    uuiNode.children.Add(child);
                }
            }

            // Types and names default in the same way as in the local conversion, with "Node" as
            // the final fallback for both.
            return uuiNode;
        }
    }
}
