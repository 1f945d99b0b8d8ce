/*
 * Builds a Unity UI hierarchy in the editor from a UUIStructure node tree and can save it as a
 * prefab asset. BuildFromUUI resets the shared build state, creates a Canvas root and walks the
 * tree depth-first through CreateNodeRecursive. CreateNode picks a Create* helper from each node's
 * type string, and that helper adds a RectTransform, UI components and any helper children.
 * Sprites are looked up first through the caller's texture mappings and then through a fixed set
 * of asset folders and extensions. When a sprite is missing, a colour is chosen from keywords in
 * the node name or from the node type. Once the tree exists, Slider objects are re-wired to their
 * fill and handle children, and the root is then either saved and destroyed or left in the open
 * scene.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEditor;
using UnityEngine;
using UnityEngine.UI;

namespace AlraVan
{
    /// <summary>
    /// All per-build state lives in instance fields that BuildFromUUI resets, so LoadSprite and the
    /// stats counters only have valid data during a BuildFromUUI call.
    /// </summary>
    public class PrefabBuilder
    {
        /// <summary>
        /// Because this is a const false, Log prints nothing. Set it to true to trace node creation
        /// and sprite lookups. LogError and the LoadSprite warning print regardless of this flag.
        /// </summary>
        private const bool DEBUG = false;

        private void Log(string message)
        {
            if (DEBUG) Debug.Log($"[PrefabBuilder] {message}");
        }

        private void LogError(string message)
        {
            Debug.LogError($"[PrefabBuilder] {message}");
        }
        /// <summary>
        /// Counters and errors for the current build. It is the same object returned as
        /// result.stats, so every increment made by the Create* helpers appears in the result.
        /// </summary>
        private BuildStats _stats;
        /// <summary>
        /// Maps a sprite name to an asset path and is checked before any folder search. It is never
        /// null during a build, because BuildFromUUI substitutes an empty dictionary.
        /// </summary>
        private Dictionary<string, string> _textureMappings;

        /// <summary>
        /// Canvas of the current build. It is kept in a field so the catch block in BuildFromUUI
        /// can destroy a half-built hierarchy.
        /// </summary>
        private GameObject _rootNode;
        /// <summary>
        /// Each created node is stored under both its dotted path and its bare name. The Canvas
        /// root is not stored, and a later key that equals an earlier one replaces it.
        /// </summary>
        private Dictionary<string, GameObject> _nodeNameMap;

        // 默认字体搜索路径
        private const string DEFAULT_FONT_PATH = "Assets/Arial.ttf";

        // 节点类型视觉回退颜色（当 sprite 找不到时使用）
        private static readonly Dictionary<string, Color> TYPE_COLORS = new Dictionary<string, Color>
        {
            { "Button", new Color(0.29f, 0.56f, 0.85f, 0.6f) },       // 蓝色
            { "Panel", new Color(0.17f, 0.24f, 0.31f, 0.5f) },        // 深灰蓝
            { "Image", new Color(0.4f, 0.4f, 0.4f, 0.4f) },           // 中灰
            { "InputField", new Color(0.93f, 0.94f, 0.95f, 0.7f) },   // 浅灰
            { "EditBox", new Color(0.93f, 0.94f, 0.95f, 0.7f) },      // 浅灰
            { "Text", new Color(0.2f, 0.2f, 0.2f, 0.8f) },            // 深灰（文字框）
            { "Label", new Color(0.2f, 0.2f, 0.2f, 0.8f) },           // 深灰（标签）
            { "Toggle", new Color(0.15f, 0.68f, 0.38f, 0.6f) },       // 绿色
            { "Slider", new Color(0.95f, 0.61f, 0.07f, 0.6f) },       // 橙色
            { "ProgressBar", new Color(0.2f, 0.6f, 0.8f, 0.6f) },     // 青色
            { "ScrollView", new Color(0.3f, 0.3f, 0.3f, 0.3f) },       // 透明深灰
            { "Container", new Color(0.35f, 0.35f, 0.35f, 0.3f) },     // 半透明中灰
            { "Sprite", new Color(0.5f, 0.5f, 0.5f, 0.4f) },          // 灰色
            { "Default", new Color(0.5f, 0.5f, 0.5f, 0.4f) }          // 默认灰色
        };

        /// <summary>
        /// Failures do not surface as exceptions. A null root, a thrown error or a failed save is
        /// recorded in stats under "build", the partial canvas is destroyed and success is false.
        /// options must be non-null, because it is read before the try block.
        /// </summary>
        public BuildResult BuildFromUUI(UUIStructure uui, BuildOptions options)
        {
            // The null-conditional reads allow these logs to run before the root is validated.
            Log("========================================");
            Log("BuildFromUUI() 开始");
            Log($"UUI root type: {uui?.root?.type}");
            Log($"UUI root children: {uui?.root?.children?.Count ?? 0}");

            // Fresh state on every call, so a reused builder carries no stats, mappings or node
            // names over from a previous build.
            _stats = new BuildStats();
            // A null mapping becomes empty, so LoadSprite can call TryGetValue without a check and
            // goes straight to the folder search.
            _textureMappings = options.TextureMappings ?? new Dictionary<string, string>();
            _nodeNameMap = new Dictionary<string, GameObject>();
            _rootNode = null;

            // result.stats shares the _stats object, so counts and errors gathered later,
            // including in the catch block, appear in the returned result.
            var result = new BuildResult { stats = _stats };

            try
            {
                // Throwing lets the catch block record this case like any other failure. _rootNode
                // is still null at this point, so nothing is destroyed.
                if (uui?.root == null)
                {
                    throw new Exception("UUI结构无效：root节点为空");
                }

                // 创建根节点（Canvas）
                _rootNode = CreateCanvas(options.Name);
                // The canvas counts as one node. Its Canvas, CanvasScaler and GraphicRaycaster are
                // not added to componentsCreated.
                _stats.nodesCreated++;

                // 递归创建子节点
                if (uui.root.children != null)
                {
                    // Top-level children start with an empty parent path, so their path key is
                    // just their name.
                    foreach (var child in uui.root.children)
                    {
                        CreateNodeRecursive(child, _rootNode.transform);
                    }
                }

                // 解析component之间的引用
                ResolveComponentReferences(_rootNode.transform);

                // 保存Prefab
                if (!string.IsNullOrEmpty(options.OutputPath))
                {
                    // Creates the folder of OutputPath before saving, so the prefab has a
                    // directory to be written into.
                    EnsureDirectoryExists(options.OutputPath);
                    // On success SavePrefab destroys the scene object. rootNode below then refers
                    // to a destroyed object, which Unity compares equal to null. A failed save
                    // returns null and fails the build. Without an OutputPath the hierarchy stays
                    // in the open scene.
                    result.prefabPath = SavePrefab(_rootNode, options.OutputPath)
                        ?? throw new Exception($"保存Prefab失败: {options.OutputPath}");
                    result.success = true;
                }
                else
                {
                    // Without an output path, success only means the tree was built and references
                    // were resolved.
                    result.success = true;
                }

                result.rootNode = _rootNode;

                Log($"BuildFromUUI() 完成, nodesCreated: {_stats.nodesCreated}");
            }
            catch (Exception e)
            {
                // The stack trace is kept in stats so callers can inspect the failure without
                // reading the console.
                _stats.AddError("build", e.Message, e.StackTrace);
                LogError($"构建失败: {e.Message}");
                LogError($"错误堆栈: {e.StackTrace}");

                // Unity's overloaded null check also treats an already destroyed root as null. A
                // live root here means creation, reference resolution or saving went wrong, and
                // the partial hierarchy is removed from the scene.
                if (_rootNode != null)
                {
                    UnityEngine.Object.DestroyImmediate(_rootNode);
                }

                result.success = false;
            }

            return result;
        }

        /// <summary>
        /// 递归创建节点
        /// </summary>
        private void CreateNodeRecursive(UUINode nodeData, Transform parent, string parentPath = "")
        {
            // Null entries in a children list are skipped and are not counted.
            if (nodeData == null) return;

            var go = CreateNode(nodeData, parent);
            _stats.nodesCreated++;

            // 构建完整路径并用原始名称作为key
            string nodePath = string.IsNullOrEmpty(parentPath)
                ? go.name
                : parentPath + "." + go.name;
            // Example: a child "Icon" of "Panel" under the canvas is stored as "Panel.Icon" and
            // also as "Icon". go.name is used, so an unnamed node contributes its type name to the
            // path. Siblings with the same name share one path key, so only the last of them stays
            // in the map.
            _nodeNameMap[nodePath] = go;
            // 同时保存简化名称以便查找
            _nodeNameMap[go.name] = go;

            Log($"创建节点: {nodePath}, type: {nodeData.type}");

            // 递归创建子节点
            if (nodeData.children != null)
            {
                foreach (var child in nodeData.children)
                {
                    // Passing nodePath down builds the dotted chain one level per recursion.
                    CreateNodeRecursive(child, go.transform, nodePath);
                }
            }
        }

        /// <summary>
        /// 根据类型创建节点
        /// </summary>
        private GameObject CreateNode(UUINode nodeData, Transform parent)
        {
            // A null type becomes Sprite and so gets an Image. A type string that is present but
            // not recognised falls to the default branch and gets only a RectTransform.
            string nodeType = nodeData.type ?? "Sprite";

            // 使用node.name或fallback到type名称
            string nodeName = string.IsNullOrEmpty(nodeData.name) ? nodeType : nodeData.name;

            // A new GameObject has a plain Transform. The RectTransform that every helper adds
            // replaces it.
            var go = new GameObject(nodeName);
            // Parenting happens before the type switch because CreateLabel reads the parent's
            // RectTransform width to size itself.
            go.transform.SetParent(parent, false);

            // Missing props become a default UUIProps, so the helpers read fields without null
            // checks.
            var props = nodeData.props ?? new UUIProps();

            // 根据类型添加组件
            switch (nodeType)
            {
                // Matching is exact and case-sensitive. "Text", "Panel" and "Image" have
                // TYPE_COLORS entries but no case here, so they reach CreateContainer and draw
                // nothing.
                case "Sprite":
                    CreateSprite(go, props, nodeType);
                    break;
                case "Label":
                    CreateLabel(go, props);
                    break;
                case "Button":
                    CreateButton(go, props, nodeType);
                    break;
                case "EditBox":
                case "InputField":
                    CreateInputField(go, props, nodeType);
                    break;
                case "Toggle":
                    CreateToggle(go, props, nodeType);
                    break;
                case "Slider":
                    CreateSlider(go, props, nodeType);
                    break;
                case "ProgressBar":
                    CreateProgressBar(go, props, nodeType);
                    break;
                case "ScrollView":
                    CreateScrollView(go, props, nodeType);
                    break;
                case "PageView":
                    CreatePageView(go, props, nodeType);
                    break;
                case "Layout":
                    CreateLayout(go, props);
                    break;
                // Container and every unlisted type share this branch.
                case "Container":
                default:
                    CreateContainer(go, props, nodeType);
                    break;
            }

            return go;
        }

        /// <summary>
        /// 创建Sprite节点
        /// </summary>
        private void CreateSprite(GameObject go, UUIProps props, string nodeType = "Sprite")
        {
            var rect = go.AddComponent<RectTransform>();
            // Geometry is applied before the Image is added. The Image draws inside the rect set
            // here.
            SetupRectTransform(rect, props);

            var image = go.AddComponent<Image>();

            bool spriteLoaded = false;

            // 加载Sprite
            if (!string.IsNullOrEmpty(props.spriteFrame))
            {
                var sprite = LoadSprite(props.spriteFrame);
                if (sprite != null)
                {
                    image.sprite = sprite;
                    spriteLoaded = true;
                    Log($"设置Sprite: {props.spriteFrame}");
                }
                else
                {
                    Log($"找不到Sprite: {props.spriteFrame}");
                }
            }

            // When a sprite loads, props.color tints it, and an absent or unparsable colour gives
            // white. Otherwise the name/type fallback sets the colour and props.color is ignored.
            if (!spriteLoaded)
            {
                // sprite缺失，应用视觉回退
                ApplyVisualFallback(image, props, go.name, nodeType);
            }
            else
            {
                image.color = ParseColor(props.color);
            }

            // 设置沿伸模式
            if (props.type > 0)
            {
                // props.type is cast directly to Image.Type: 1 Sliced, 2 Tiled, 3 Filled. Zero or
                // a negative value keeps Simple. In CreateLayout the same field selects the layout
                // group instead.
                image.type = (Image.Type)props.type;
            }

            // Counts the RectTransform and the Image.
            _stats.componentsCreated += 2;
        }

        /// <summary>
        /// 视觉回退：sprite缺失时根据节点名和类型推断颜色
        /// </summary>
        private void ApplyVisualFallback(Image image, UUIProps props, string nodeName, string nodeType)
        {
            // 1. 先尝试从名称推断语义颜色（如 cancel→红色）
            Color fallbackColor = GetFallbackColor(nodeName, nodeType);
            // Only the colour changes. image.sprite stays null, so the Image draws a solid tinted
            // rectangle over its rect.
            image.color = fallbackColor;
            Log($"[视觉回退] {nodeName}: 使用颜色 R={fallbackColor.r:F2} G={fallbackColor.g:F2} B={fallbackColor.b:F2} A={fallbackColor.a:F2}");
        }

        /// <summary>
        /// 获取节点的默认回退颜色。优先按名称推断语义颜色，否则按类型取默认色。
        /// </summary>
        private Color GetFallbackColor(string nodeName, string nodeType)
        {
            // 1. 按名称推断语义颜色
            Color semColor = InferSemanticColor(nodeName);
            // default(Color) is transparent black (0,0,0,0) and means "no match". Every semantic
            // colour has alpha 0.6, so a real match is never mistaken for it.
            if (semColor != default(Color)) return semColor;

            // 2. 按类型取默认色
            Color typeColor;
            // Example: "Slider" gives orange (0.95, 0.61, 0.07, 0.6). A type with no entry, such
            // as "PageView" or "Layout", gets the Default grey.
            if (TYPE_COLORS.TryGetValue(nodeType, out typeColor))
            {
                return typeColor;
            }
            return TYPE_COLORS["Default"];
        }

        /// <summary>
        /// 根据名称关键词推断语义颜色
        /// </summary>
        private Color InferSemanticColor(string nodeName)
        {
            // An empty or null name never produces a semantic colour.
            if (string.IsNullOrEmpty(nodeName)) return default(Color);

            // Keywords match as substrings, not whole words, and the groups are tried red, green,
            // blue, orange, with the first hit winning. "btn_close_ok" is therefore red, "token"
            // hits "ok" and is green, and "domain" hits "main" and is blue. An unnamed EditBox is
            // named after its type, so "editbox" hits "edit" and turns orange instead of taking
            // its light-grey type colour.
            string lower = nodeName.ToLower();

            // 红色系 - 危险/删除/取消/关闭
            if (lower.Contains("cancel") || lower.Contains("delete") ||
                lower.Contains("close") || lower.Contains("remove") ||
                lower.Contains("danger") || lower.Contains("warning") ||
                lower.Contains("exit") || lower.Contains("quit"))
                return new Color(0.91f, 0.30f, 0.24f, 0.6f);  // #E74C3C 半透明

            // 绿色系 - 确认/成功/通过/保存
            if (lower.Contains("confirm") || lower.Contains("ok") ||
                lower.Contains("save") || lower.Contains("submit") ||
                lower.Contains("accept") || lower.Contains("yes") ||
                lower.Contains("agree") || lower.Contains("apply"))
                return new Color(0.15f, 0.68f, 0.38f, 0.6f);  // #27AE60 半透明

            // 蓝色系 - 信息/链接/查看/主按钮
            if (lower.Contains("login") || lower.Contains("start") ||
                lower.Contains("begin") || lower.Contains("next") ||
                lower.Contains("continue") || lower.Contains("main") ||
                lower.Contains("primary") || lower.Contains("default"))
                return new Color(0.29f, 0.56f, 0.85f, 0.6f);  // #4A90D9 半透明

            // 橙色系 - 警告/编辑/设置
            if (lower.Contains("setting") || lower.Contains("config") ||
                lower.Contains("option") || lower.Contains("edit") ||
                lower.Contains("modify") || lower.Contains("change"))
                return new Color(0.95f, 0.61f, 0.07f, 0.6f);  // #F39C12 半透明

            // 不匹配任何关键词，返回无效值
            return default(Color);
        }

        /// <summary>
        /// 创建Label节点
        /// </summary>
        private void CreateLabel(GameObject go, UUIProps props)
        {
            // Label does not call SetupRectTransform, so props.rotation, scaleX, scaleY and height
            // are not applied. Width is handled further down.
            var rect = go.AddComponent<RectTransform>();
            rect.anchoredPosition = new Vector2(props.x, props.y);
            rect.anchorMin = new Vector2(0.5f, 0.5f);
            rect.anchorMax = new Vector2(0.5f, 0.5f);
            rect.pivot = new Vector2(0.5f, 0.5f);

            var text = go.AddComponent<Text>();
            text.text = props.text ?? "";
            // A font size of zero or less falls back to 24.
            text.fontSize = props.fontSize > 0 ? props.fontSize : 24;
            text.color = ParseColor(props.color);
            text.alignment = ParseTextAlignment(props.align, props.verticalAlign);

            // 加载默认字体
            text.font = LoadDefaultFont();

            // 设置行高系数
            if (props.lineHeight > 0)
            {
                // Text.lineSpacing is a multiplier of the normal line height, so lineHeight is
                // used as a factor, not as a pixel value.
                text.lineSpacing = props.lineHeight;
            }

            // 添加ContentSizeFitter以自动调整大小
            var sizeFitter = go.AddComponent<ContentSizeFitter>();

            // 设置Label宽度：优先服务端提供，否则从父节点继承或使用默认值
            float maxWidth = 0;
            // needsSize ends true on every path, because the default below covers any width that
            // is still unset.
            bool needsSize = false;

            if (props.width > 0)
            {
                maxWidth = props.width;
                needsSize = true;
                Log($"使用服务端提供的宽度: {maxWidth}");
            }
            else if (go.transform.parent != null)
            {
                // Parents are built before their children, so a parent's size from
                // SetupRectTransform is already set. A parent without a RectTransform, or with
                // width zero or less, skips this branch.
                var parentRect = go.transform.parent as RectTransform;
                if (parentRect != null && parentRect.rect.width > 0)
                {
                    // Leaves a margin of 10 on each side: a parent 300 wide gives a label 280
                    // wide. A parent 20 wide or narrower yields zero or less, which the check
                    // below replaces with 800.
                    maxWidth = parentRect.rect.width - 20;
                    needsSize = true;
                    Log($"检测到父节点宽度 {parentRect.rect.width}，设置最大宽度 {maxWidth}");
                }
            }

            // 默认最大宽度（没有任何提示时）
            if (maxWidth <= 0)
            {
                maxWidth = 800;
                needsSize = true;
                Log($"使用默认最大宽度: {maxWidth}");
            }

            if (needsSize)
            {
                // Height 0 is only a starting value. With horizontal wrapping and a vertical
                // PreferredSize fitter, the layout system grows the height to fit the wrapped
                // lines at this fixed width.
                rect.sizeDelta = new Vector2(maxWidth, 0); // 高度由ContentSizeFitter自动计算
                text.horizontalOverflow = HorizontalWrapMode.Wrap;
                text.verticalOverflow = VerticalWrapMode.Overflow;
                sizeFitter.horizontalFit = ContentSizeFitter.FitMode.Unconstrained;
                sizeFitter.verticalFit = ContentSizeFitter.FitMode.PreferredSize;
                Log($"创建Label: text='{text.text}', fontSize={text.fontSize}, maxWidth={maxWidth}, 自动换行");
            }

            // A Label has no Image, so it never uses the visual fallback colours.
            _stats.componentsCreated += 3; // RectTransform + Text + ContentSizeFitter
        }

        /// <summary>
        /// 创建Button节点
        /// </summary>
        private void CreateButton(GameObject go, UUIProps props, string nodeType = "Button")
        {
            var rect = go.AddComponent<RectTransform>();
            SetupRectTransform(rect, props);

            var image = go.AddComponent<Image>();

            bool spriteLoaded = false;
            if (!string.IsNullOrEmpty(props.spriteFrame))
            {
                var sprite = LoadSprite(props.spriteFrame);
                if (sprite != null)
                {
                    image.sprite = sprite;
                    spriteLoaded = true;
                }
            }

            if (!spriteLoaded)
            {
                // The name is checked before the type. An unnamed Button gets the blue from
                // TYPE_COLORS, while one named "btnCancel" gets red.
                ApplyVisualFallback(image, props, go.name, nodeType);
            }
            else
            {
                image.color = ParseColor(props.color);
            }

            // The Button is added after the Image so targetGraphic can point at it. interactable
            // is copied from props as given, so the default of that field decides whether buttons
            // start clickable.
            var button = go.AddComponent<Button>();
            button.targetGraphic = image;
            button.interactable = props.interactable;

            // 设置过渡类型
            if (!string.IsNullOrEmpty(props.transition))
            {
                // Without a transition string the Button keeps Unity's default, ColorTint, so the
                // colour block below still runs. An unrecognised string gives None and skips that
                // block.
                button.transition = ParseTransitionType(props.transition);
            }

            // 设置transition状态颜色（关键！Button需要显式设置颜色状态）
            if (button.transition == Selectable.Transition.ColorTint)
            {
                // ColorBlock is a struct, so it is copied out, edited and assigned back; editing
                // button.colors in place would change only a copy. States with no prop keep
                // Unity's default colours.
                ColorBlock colors = button.colors;

                // 从服务端props获取颜色状态值
                if (!string.IsNullOrEmpty(props.normalColor))
                {
                    colors.normalColor = ParseColor(props.normalColor);
                }
                if (!string.IsNullOrEmpty(props.hoverColor))
                {
                    colors.highlightedColor = ParseColor(props.hoverColor);
                }
                if (!string.IsNullOrEmpty(props.pressedColor))
                {
                    colors.pressedColor = ParseColor(props.pressedColor);
                }
                if (!string.IsNullOrEmpty(props.disabledColor))
                {
                    colors.disabledColor = ParseColor(props.disabledColor);
                }

                button.colors = colors;
            }

            // 如果有标签，添加子Text节点
            if (props.label != null && !string.IsNullOrEmpty(props.label.text))
            {
                // The label child fills the whole button with zero offsets. It is created here
                // rather than through CreateNodeRecursive, so it is neither counted nor stored in
                // _nodeNameMap.
                var textGo = new GameObject("Text");
                textGo.transform.SetParent(go.transform, false);

                var textRect = textGo.AddComponent<RectTransform>();
                textRect.anchorMin = Vector2.zero;
                textRect.anchorMax = Vector2.one;
                textRect.offsetMin = Vector2.zero;
                textRect.offsetMax = Vector2.zero;

                var text = textGo.AddComponent<Text>();
                text.text = props.label.text;
                text.fontSize = props.label.fontSize > 0 ? props.label.fontSize : 24;
                // A missing label colour gives white text.
                text.color = ParseColor(props.label.color);
                text.alignment = TextAnchor.MiddleCenter;
                text.font = LoadDefaultFont();
            }

            Log($"创建Button: interactable={button.interactable}, transition={button.transition}");
            _stats.componentsCreated += 3; // RectTransform + Image + Button
        }

        /// <summary>
        /// 创建InputField节点
        /// </summary>
        private void CreateInputField(GameObject go, UUIProps props, string nodeType = "InputField")
        {
            var rect = go.AddComponent<RectTransform>();
            SetupRectTransform(rect, props);

            var image = go.AddComponent<Image>();

            bool spriteLoaded = false;
            if (!string.IsNullOrEmpty(props.spriteFrame))
            {
                var sprite = LoadSprite(props.spriteFrame);
                if (sprite != null)
                {
                    image.sprite = sprite;
                    spriteLoaded = true;
                }
            }

            if (!spriteLoaded)
            {
                ApplyVisualFallback(image, props, go.name, nodeType);
            }
            else
            {
                image.color = ParseColor(props.color);
            }

            // InputField displays its value and hint through Text components, which are created
            // below as children and wired to the field afterwards.
            var inputField = go.AddComponent<InputField>();
            inputField.targetGraphic = image;

            // 创建文本显示节点
            var textGo = new GameObject("Text");
            textGo.transform.SetParent(go.transform, false);

            var textRect = textGo.AddComponent<RectTransform>();
            textRect.anchorMin = Vector2.zero;
            textRect.anchorMax = Vector2.one;
            // Insets the text 10 units left and right and 5 top and bottom. The placeholder uses
            // the same inset so the two overlap exactly.
            textRect.offsetMin = new Vector2(10, 5);
            textRect.offsetMax = new Vector2(-10, -5);

            var text = textGo.AddComponent<Text>();
            text.font = LoadDefaultFont();
            text.fontSize = props.fontSize > 0 ? props.fontSize : 24;
            // Typed text is always black. props.color only tints the background when a sprite has
            // loaded.
            text.color = Color.black;

            // 创建Placeholder节点
            var placeholderGo = new GameObject("Placeholder");
            placeholderGo.transform.SetParent(go.transform, false);

            var placeholderRect = placeholderGo.AddComponent<RectTransform>();
            placeholderRect.anchorMin = Vector2.zero;
            placeholderRect.anchorMax = Vector2.one;
            placeholderRect.offsetMin = new Vector2(10, 5);
            placeholderRect.offsetMax = new Vector2(-10, -5);

            var placeholder = placeholderGo.AddComponent<Text>();
            placeholder.font = LoadDefaultFont();
            placeholder.fontSize = props.fontSize > 0 ? props.fontSize : 24;
            placeholder.color = new Color(0.5f, 0.5f, 0.5f, 0.5f);
            placeholder.text = props.placeholder ?? "";

            inputField.textComponent = text;
            inputField.placeholder = placeholder;
            // props.text sets the starting value. The placeholder text shows while that value is
            // empty.
            inputField.text = props.text ?? "";

            if (props.maxLength > 0)
            {
                // Only positive lengths set a limit. A limit of 0 keeps InputField's default,
                // which is unlimited.
                inputField.characterLimit = props.maxLength;
            }

            _stats.componentsCreated += 6; // RectTransform + Image + InputField + 2 Text children
        }

        /// <summary>
        /// 创建Toggle节点
        /// </summary>
        private void CreateToggle(GameObject go, UUIProps props, string nodeType = "Toggle")
        {
            var rect = go.AddComponent<RectTransform>();
            SetupRectTransform(rect, props);

            var toggle = go.AddComponent<Toggle>();
            toggle.isOn = props.isChecked;

            // 判断是否有双图片（开关状态有不同图片）
            bool hasOnSprite = !string.IsNullOrEmpty(props.spriteFrame);
            // Three layouts follow: both names set, only spriteFrame set, or neither. A
            // checkMarkSprite given without spriteFrame is handled the same as having neither.
            bool hasOffSprite = !string.IsNullOrEmpty(props.checkMarkSprite);

            // 创建背景容器
            var bgGo = new GameObject("Background");
            bgGo.transform.SetParent(go.transform, false);

            var bgRect = bgGo.AddComponent<RectTransform>();
            bgRect.anchorMin = Vector2.zero;
            bgRect.anchorMax = Vector2.one;
            // Anchors spanning the toggle plus a zero sizeDelta make the background fill the
            // toggle's rect exactly.
            bgRect.sizeDelta = Vector2.zero;
            bgRect.anchoredPosition = Vector2.zero;

            var bgImage = bgGo.AddComponent<Image>();
            bgImage.preserveAspect = false;

            // 根据sprite配置决定布局模式
            // spriteFrame + checkMarkSprite = 双图模式
            // 只有spriteFrame = 单图模式
            if (hasOnSprite && hasOffSprite)
            {
                // === 双图模式 ===
                // spriteFrame = 主内容（Checkmark），checkMarkSprite = 背景
                var onSprite = LoadSprite(props.spriteFrame);
                var offSprite = LoadSprite(props.checkMarkSprite);

                Log($"Toggle双图模式: onSprite={props.spriteFrame} loaded={onSprite != null}, offSprite={props.checkMarkSprite} loaded={offSprite != null}");

                // Both sprites must load for the two-image layout. If only one loads, the code
                // drops to the single-sprite handling in the next branch.
                if (onSprite != null && offSprite != null)
                {
                    // 背景使用offSprite
                    bgImage.sprite = offSprite;
                    // A sprite with a non-zero border was prepared for 9-slicing, so it is drawn
                    // Sliced and stretches without distorting its edges. Otherwise it stays
                    // Simple.
                    if (offSprite.border != Vector4.zero)
                    {
                        bgImage.type = Image.Type.Sliced;
                    }

                    // 创建Checkmark容器(onSprite)作为背景的子节点
                    // 点击时隐藏Checkmark显示Background，形成翻牌效果
                    var checkGo = new GameObject("Checkmark");
                    // The Checkmark is a child of Background, so it draws over it. Toggle fades
                    // this graphic with isOn, so the on state shows onSprite and the off state
                    // reveals the background.
                    checkGo.transform.SetParent(bgGo.transform, false);

                    var checkRect = checkGo.AddComponent<RectTransform>();
                    checkRect.anchorMin = Vector2.zero;
                    checkRect.anchorMax = Vector2.one;
                    checkRect.sizeDelta = Vector2.zero;
                    checkRect.anchoredPosition = Vector2.zero;

                    var checkImage = checkGo.AddComponent<Image>();
                    checkImage.sprite = onSprite;
                    if (onSprite.border != Vector4.zero)
                    {
                        checkImage.type = Image.Type.Sliced;
                    }
                    toggle.graphic = checkImage;

                    // targetGraphic指向背景，Toggle点击效果在背景上
                    toggle.targetGraphic = bgImage;
                }
                else if (onSprite != null || offSprite != null)
                {
                    // 只有一个sprite加载成功，降级为单图开关
                    var availSprite = onSprite ?? offSprite;
                    bgImage.sprite = availSprite;
                    if (availSprite.border != Vector4.zero)
                    {
                        bgImage.type = Image.Type.Sliced;
                    }
                    toggle.targetGraphic = bgImage;
                    // 创建内置Checkmark作为开关状态子节点
                    CreateDefaultCheckmark(bgGo, toggle);
                }
                else
                {
                    // 两个都加载失败，降级为视觉回退
                    Log($"Toggle sprite全部加载失败，使用视觉回退");
                    // The fallback colour goes on the background only. The default checkmark keeps
                    // its own opaque blue.
                    Color fallbackColor = GetFallbackColor(go.name, nodeType);
                    bgImage.color = fallbackColor;
                    toggle.targetGraphic = bgImage;
                    CreateDefaultCheckmark(bgGo, toggle);
                }
            }
            else if (hasOnSprite)
            {
                // === 单图模式 ===
                var bgSprite = LoadSprite(props.spriteFrame);
                if (bgSprite != null)
                {
                    bgImage.sprite = bgSprite;
                    if (bgSprite.border != Vector4.zero)
                    {
                        bgImage.type = Image.Type.Sliced;
                    }
                    toggle.targetGraphic = bgImage;
                    // Over a real sprite the checkmark is blue at alpha 0.8, so the sprite shows
                    // through. The other branches use the opaque default.
                    CreateDefaultCheckmark(bgGo, toggle, new Color(0.2f, 0.6f, 1f, 0.8f));
                }
                else
                {
                    Color fallbackColor = GetFallbackColor(go.name, nodeType);
                    bgImage.color = fallbackColor;
                    toggle.targetGraphic = bgImage;
                    CreateDefaultCheckmark(bgGo, toggle);
                }
            }
            else
            {
                // 无spriteFrame，纯视觉回退
                Color fallbackColor = GetFallbackColor(go.name, nodeType);
                bgImage.color = fallbackColor;
                toggle.targetGraphic = bgImage;
                CreateDefaultCheckmark(bgGo, toggle);
            }

            // 标签
            if (props.label != null && !string.IsNullOrEmpty(props.label.text))
            {
                var labelGo = new GameObject("Label");
                labelGo.transform.SetParent(go.transform, false);

                var labelRect = labelGo.AddComponent<RectTransform>();
                labelRect.anchorMin = Vector2.zero;
                labelRect.anchorMax = Vector2.one;
                // With anchors spanning the toggle, these offsets place the label to its right. If
                // width is 40, the left edge sits 10 past the toggle's right edge and the right
                // edge 110 past it, giving a label 140 wide (toggle width + 100).
                labelRect.offsetMin = new Vector2(props.width + 10, 0);
                labelRect.offsetMax = new Vector2(props.width + 10 + 100, 0);

                var label = labelGo.AddComponent<Text>();
                label.text = props.label.text;
                label.font = LoadDefaultFont();
                // Font size is fixed at 20 and the colour is Text's default. props.label.fontSize
                // and props.label.color are not read here.
                label.fontSize = 20;
                label.alignment = TextAnchor.MiddleLeft;
            }

            _stats.componentsCreated += 5;
        }

        /// <summary>
        /// 创建默认Checkmark节点（当没有checkMarkSprite时使用）
        /// </summary>
        private void CreateDefaultCheckmark(GameObject background, Toggle toggle, Color? color = null)
        {
            // The checkmark is always parented under the background so it draws on top and fills
            // it. It becomes toggle.graphic, replacing any graphic set before.
            var checkGo = new GameObject("Checkmark");
            checkGo.transform.SetParent(background.transform, false);

            var checkRect = checkGo.AddComponent<RectTransform>();
            checkRect.anchorMin = Vector2.zero;
            checkRect.anchorMax = Vector2.one;
            checkRect.sizeDelta = Vector2.zero;
            checkRect.anchoredPosition = Vector2.zero;

            var checkImage = checkGo.AddComponent<Image>();
            checkImage.preserveAspect = false;
            // No sprite is assigned, so the checkmark is a solid rectangle. Opaque blue is used
            // when no colour is passed.
            checkImage.color = color ?? new Color(0.2f, 0.6f, 1f, 1f);

            toggle.graphic = checkImage;
        }

        /// <summary>
        /// 创建Slider节点
        /// </summary>
        private void CreateSlider(GameObject go, UUIProps props, string nodeType = "Slider")
        {
            var rect = go.AddComponent<RectTransform>();
            SetupRectTransform(rect, props);

            var slider = go.AddComponent<Slider>();
            // Slider's default range is 0 to 1, so progress acts as a fraction, and Slider clamps
            // values outside that range.
            slider.value = props.progress;
            // Only 1 means right-to-left. Every other value, including 0, is left-to-right.
            slider.direction = props.direction == 1 ? Slider.Direction.RightToLeft : Slider.Direction.LeftToRight;

            // 获取视觉回退颜色
            Color fallbackColor = GetFallbackColor(go.name, nodeType);

            // 创建背景
            var bgGo = new GameObject("Background");
            // Background, Fill Area and Handle Slide Area are siblings in this order. Sibling
            // order is draw order, so the fill draws over the background and the handle over both.
            bgGo.transform.SetParent(go.transform, false);

            var bgRect = bgGo.AddComponent<RectTransform>();
            bgRect.anchorMin = Vector2.zero;
            bgRect.anchorMax = Vector2.one;
            bgRect.offsetMin = Vector2.zero;
            bgRect.offsetMax = Vector2.zero;

            var bgImage = bgGo.AddComponent<Image>();

            // 背景图
            bool bgLoaded = false;
            if (!string.IsNullOrEmpty(props.bgSprite))
            {
                var bgSprite = LoadSprite(props.bgSprite);
                if (bgSprite != null)
                {
                    bgImage.sprite = bgSprite;
                    // White shows the sprite without any tint.
                    bgImage.color = Color.white;
                    bgLoaded = true;
                }
            }
            // An unloaded background uses half the fallback RGB at alpha 0.5. Slider orange (0.95,
            // 0.61, 0.07) becomes (0.475, 0.305, 0.035, 0.5).
            if (!bgLoaded)
            {
                // 回退：半透明灰色背景
                bgImage.color = new Color(fallbackColor.r * 0.5f, fallbackColor.g * 0.5f, fallbackColor.b * 0.5f, 0.5f);
            }

            // 创建Fill容器
            var fillAreaGo = new GameObject("Fill Area");
            fillAreaGo.transform.SetParent(go.transform, false);

            var fillAreaRect = fillAreaGo.AddComponent<RectTransform>();
            fillAreaRect.anchorMin = Vector2.zero;
            fillAreaRect.anchorMax = Vector2.one;
            fillAreaRect.offsetMin = Vector2.zero;
            fillAreaRect.offsetMax = Vector2.zero;

            // 创建Fill
            var fillGo = new GameObject("Fill");
            fillGo.transform.SetParent(fillAreaGo.transform, false);

            var fillRect = fillGo.AddComponent<RectTransform>();
            // The fill starts stretched over its area. Once it is assigned as fillRect, Slider
            // sizes it from value, so a progress of 0.3 fills 30 percent of the width.
            fillRect.anchorMin = Vector2.zero;
            fillRect.anchorMax = Vector2.one;
            fillRect.offsetMin = Vector2.zero;
            fillRect.offsetMax = Vector2.zero;

            var fillImage = fillGo.AddComponent<Image>();

            // 进度条图
            bool barLoaded = false;
            if (!string.IsNullOrEmpty(props.barSprite))
            {
                var barSprite = LoadSprite(props.barSprite);
                if (barSprite != null)
                {
                    fillImage.sprite = barSprite;
                    barLoaded = true;
                }
            }
            if (!barLoaded)
            {
                // 回退：使用节点类型颜色
                fillImage.color = fallbackColor;
            }
            else
            {
                fillImage.color = Color.white;
            }

            // 创建Slide Area（滑块区域）作为Handle的父容器
            var slideAreaGo = new GameObject("Handle Slide Area");
            slideAreaGo.transform.SetParent(go.transform, false);

            var slideAreaRect = slideAreaGo.AddComponent<RectTransform>();
            slideAreaRect.anchorMin = Vector2.zero;
            slideAreaRect.anchorMax = Vector2.one;
            slideAreaRect.offsetMin = Vector2.zero;
            slideAreaRect.offsetMax = Vector2.zero;

            // 创建Handle
            var handleGo = new GameObject("Handle");
            handleGo.transform.SetParent(slideAreaGo.transform, false);

            var handleRect = handleGo.AddComponent<RectTransform>();
            // No anchors are set, so the handle keeps RectTransform's centred defaults at 20 by
            // 20. Slider then moves it along the slide area according to value.
            handleRect.sizeDelta = new Vector2(20, 20);

            var handleImage = handleGo.AddComponent<Image>();

            // Handle图
            bool handleLoaded = false;
            if (!string.IsNullOrEmpty(props.handleSprite))
            {
                var handleSprite = LoadSprite(props.handleSprite);
                if (handleSprite != null)
                {
                    handleImage.sprite = handleSprite;
                    handleLoaded = true;
                }
            }
            if (!handleLoaded)
            {
                // 回退：使用节点类型颜色
                handleImage.color = fallbackColor;
            }
            else
            {
                handleImage.color = Color.white;
            }

            // 设置Slider的fillRect
            slider.fillRect = fillRect;
            // targetGraphic on the handle means pointer tinting applies to the handle, not to the
            // bar. ResolveProgressBarReferences later assigns these same objects again.
            slider.handleRect = handleRect;
            slider.targetGraphic = handleImage;

            _stats.componentsCreated += 8; // 包含Handle Slide Area
        }

        /// <summary>
        /// 创建ProgressBar节点
        /// </summary>
        private void CreateProgressBar(GameObject go, UUIProps props, string nodeType = "ProgressBar")
        {
            // ProgressBar类似于Slider但没有滑块
            // 复用Slider的创建逻辑，但需要特殊处理Fill区域
            CreateSlider(go, props, nodeType);

            // 获取创建的Slider组件
            var slider = go.GetComponent<Slider>();
            // ProgressBar reuses the Slider build with its own nodeType, so fallback colours come
            // from the cyan ProgressBar entry. Its componentsCreated still includes the eight
            // counted there.
            if (slider != null)
            {
                // ProgressBar不需要交互
                slider.interactable = false;

                // 找到并删除Handle Slide Area（包含Handle）
                var slideArea = go.transform.Find("Handle Slide Area");
                if (slideArea != null)
                {
                    // 先清除Slider对Handle的引用
                    slider.handleRect = null;
                    // References are cleared before the area is destroyed so the Slider holds no
                    // destroyed objects. DestroyImmediate is used because Destroy is not allowed
                    // outside play mode. Since the area is gone, ResolveProgressBarReferences
                    // finds no handle and these stay null.
                    slider.targetGraphic = null;

                    // 删除Slide Area
                    UnityEngine.Object.DestroyImmediate(slideArea.gameObject);
                }
            }
        }

        /// <summary>
        /// 创建ScrollView节点
        /// </summary>
        private void CreateScrollView(GameObject go, UUIProps props, string nodeType = "ScrollView")
        {
            var rect = go.AddComponent<RectTransform>();
            SetupRectTransform(rect, props);

            // 添加mask
            go.AddComponent<Mask>();

            // 添加Image作为滚动区域
            var image = go.AddComponent<Image>();
            // The colour always comes from the fallback, because ScrollView reads no sprite prop.
            image.color = GetFallbackColor(go.name, nodeType);

            // 创建ScrollRect
            var scrollRect = go.AddComponent<ScrollRect>();
            // horizontal, vertical and inertia are copied directly. CreatePageView overrides
            // inertia afterwards.
            scrollRect.horizontal = props.horizontal;
            scrollRect.vertical = props.vertical;
            scrollRect.inertia = props.inertia;

            // 创建viewport
            var viewportGo = new GameObject("Viewport");
            viewportGo.transform.SetParent(go.transform, false);

            var viewportRect = viewportGo.AddComponent<RectTransform>();
            viewportRect.anchorMin = Vector2.zero;
            viewportRect.anchorMax = Vector2.one;
            viewportRect.offsetMin = Vector2.zero;
            viewportRect.offsetMax = Vector2.zero;

            // The viewport clips content to its own rect. The clear Image exists so the Mask has a
            // graphic to use.
            viewportGo.AddComponent<Mask>();
            var viewportImage = viewportGo.AddComponent<Image>();
            viewportImage.color = Color.clear;

            // 创建content
            var contentGo = new GameObject("Content");
            contentGo.transform.SetParent(viewportGo.transform, false);

            var contentRect = contentGo.AddComponent<RectTransform>();
            // Content is anchored to the top edge with a top-left pivot, stretching horizontally,
            // so it grows downward. Child UUI nodes are parented by CreateNodeRecursive to the
            // ScrollView object itself, not to this Content.
            contentRect.anchorMin = new Vector2(0, 1);
            contentRect.anchorMax = Vector2.one;
            contentRect.pivot = new Vector2(0, 1);
            contentRect.sizeDelta = new Vector2(0, 0);

            var sizeFitter = contentGo.AddComponent<ContentSizeFitter>();
            sizeFitter.verticalFit = ContentSizeFitter.FitMode.PreferredSize;

            scrollRect.viewport = viewportRect;
            scrollRect.content = contentRect;

            _stats.componentsCreated += 6; // RectTransform + Mask + Image + ScrollRect + 2 children
        }

        /// <summary>
        /// 创建PageView节点
        /// </summary>
        private void CreatePageView(GameObject go, UUIProps props, string nodeType = "PageView")
        {
            // nodeType PageView has no TYPE_COLORS entry, so an unnamed PageView gets the Default
            // grey.
            CreateScrollView(go, props, nodeType);

            // PageView使用Clamped移动并关闭惯性
            var scrollRect = go.GetComponent<ScrollRect>();
            if (scrollRect != null)
            {
                // Clamped stops at the content edges without elastic overshoot. With inertia off,
                // scrolling stops when the drag ends, whatever props.inertia said.
                scrollRect.movementType = ScrollRect.MovementType.Clamped;
                scrollRect.inertia = false;
            }
        }

        /// <summary>
        /// 创建Layout节点
        /// </summary>
        private void CreateLayout(GameObject go, UUIProps props)
        {
            var rect = go.AddComponent<RectTransform>();
            SetupRectTransform(rect, props);

            // props.type picks the group: 1 horizontal, 2 vertical, 3 grid. Any other value adds
            // no group and leaves a plain container. Layout nodes get no Image.
            switch (props.type)
            {
                case 1: // HORIZONTAL
                    var hLayout = go.AddComponent<HorizontalLayoutGroup>();
                    // Horizontal uses spacingX only, vertical uses spacingY only, and grid uses
                    // both.
                    hLayout.spacing = props.spacingX;
                    // The int casts truncate toward zero, so 7.9 becomes 7. RectOffset takes its
                    // values in the order left, right, top, bottom.
                    hLayout.padding = new RectOffset(
                        (int)props.paddingLeft,
                        (int)props.paddingRight,
                        (int)props.paddingTop,
                        (int)props.paddingBottom
                    );
                    hLayout.childAlignment = TextAnchor.UpperLeft;
                    // With child size control off, the group positions children but keeps the
                    // sizes SetupRectTransform gave them.
                    hLayout.childControlWidth = false;
                    hLayout.childControlHeight = false;
                    break;
                case 2: // VERTICAL
                    var vLayout = go.AddComponent<VerticalLayoutGroup>();
                    vLayout.spacing = props.spacingY;
                    vLayout.padding = new RectOffset(
                        (int)props.paddingLeft,
                        (int)props.paddingRight,
                        (int)props.paddingTop,
                        (int)props.paddingBottom
                    );
                    vLayout.childAlignment = TextAnchor.UpperLeft;
                    vLayout.childControlWidth = false;
                    vLayout.childControlHeight = false;
                    break;
                case 3: // GRID
                    var gridLayout = go.AddComponent<GridLayoutGroup>();
                    gridLayout.spacing = new Vector2(props.spacingX, props.spacingY);
                    gridLayout.padding = new RectOffset(
                        (int)props.paddingLeft,
                        (int)props.paddingRight,
                        (int)props.paddingTop,
                        (int)props.paddingBottom
                    );
                    gridLayout.startCorner = GridLayoutGroup.Corner.UpperLeft;
                    // startAxis 0 fills rows first; any other value fills columns first. Cell size
                    // is not set here, so GridLayoutGroup's default applies.
                    gridLayout.startAxis = props.startAxis == 0 ? GridLayoutGroup.Axis.Horizontal : GridLayoutGroup.Axis.Vertical;
                    gridLayout.childAlignment = TextAnchor.UpperLeft;
                    // Flexible places as many cells per row as the width allows.
                    gridLayout.constraint = GridLayoutGroup.Constraint.Flexible;
                    break;
            }

            _stats.componentsCreated += 2;
        }

        /// <summary>
        /// 创建Container节点（容器）
        /// </summary>
        private void CreateContainer(GameObject go, UUIProps props, string nodeType = "Container")
        {
            var rect = go.AddComponent<RectTransform>();
            SetupRectTransform(rect, props);

            // Container作为布局容器，本身不产生视觉效果
            _stats.componentsCreated += 2; // RectTransform
        }

        /// <summary>
        /// 解析组件引用
        /// </summary>
        private void ResolveComponentReferences(Transform root)
        {
            // Walks _nodeNameMap rather than the transform tree. A node stored under both a path
            // and a name key is visited twice, which only repeats the same assignments. An earlier
            // sibling that lost its shared path key keeps the references CreateSlider gave it.
            Log("解析组件引用...");

            // 使用_nodeNameMap中保存的节点来解析组件引用
            foreach (var kvp in _nodeNameMap)
            {
                var go = kvp.Value;  // 对应的GameObject

                if (go == null) continue;

                // 查找并设置各种组件
                var slider = go.GetComponent<Slider>();
                // Slider and ProgressBar nodes both carry a Slider, so both are handled here.
                if (slider != null)
                {
                    // Slider/ProgressBar组件
                    ResolveProgressBarReferences(go, slider);
                }
            }
        }

        /// <summary>
        /// 解析ProgressBar的组件引用
        /// 通过查找子组件来自动设置fillRect和handleRect
        /// </summary>
        private void ResolveProgressBarReferences(GameObject go, Slider slider)
        {
            // 查找Fill Area
            var fillAreaTransform = go.transform.Find("Fill Area");
            // Children are found by the exact names CreateSlider gives them. Transform.Find with a
            // plain name searches only direct children, hence the two-step lookups. Renaming those
            // objects in CreateSlider stops this wiring without any error.
            if (fillAreaTransform != null)
            {
                var fillTransform = fillAreaTransform.Find("Fill");
                if (fillTransform != null)
                {
                    var fillRect = fillTransform.GetComponent<RectTransform>();
                    var fillImage = fillTransform.GetComponent<Image>();

                    // The Image must also be present, although only the RectTransform is assigned.
                    if (fillRect != null && fillImage != null)
                    {
                        slider.fillRect = fillRect;
                        Log($"设置ProgressBar fillRect: {fillTransform.name}");
                    }
                }
            }

            // 查找Handle Slide Area下的Handle
            var handleAreaTransform = go.transform.Find("Handle Slide Area");
            // For a ProgressBar this area was destroyed, so handleRect and targetGraphic stay
            // null.
            if (handleAreaTransform != null)
            {
                var handleTransform = handleAreaTransform.Find("Handle");
                if (handleTransform != null)
                {
                    var handleRect = handleTransform.GetComponent<RectTransform>();
                    var handleImage = handleTransform.GetComponent<Image>();

                    if (handleRect != null && handleImage != null)
                    {
                        slider.handleRect = handleRect;
                        slider.targetGraphic = handleImage;
                        Log($"设置ProgressBar handleRect: {handleTransform.name}");
                    }
                }
            }
        }

        /// <summary>
        /// 创建Canvas根节点
        /// </summary>
        private GameObject CreateCanvas(string name)
        {
            var go = new GameObject(name);

            // Adding a Canvas also adds the RectTransform it requires.
            var canvas = go.AddComponent<Canvas>();
            canvas.renderMode = RenderMode.ScreenSpaceOverlay;
            canvas.sortingOrder = 0;

            var scaler = go.AddComponent<CanvasScaler>();
            scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
            // The UI scales against 1920x1080, blending width and height equally at 0.5. On a
            // 960x540 screen both ratios are 0.5, so the UI draws at half size.
            scaler.referenceResolution = new Vector2(1920, 1080);
            scaler.screenMatchMode = CanvasScaler.ScreenMatchMode.MatchWidthOrHeight;
            scaler.matchWidthOrHeight = 0.5f;

            // GraphicRaycaster lets buttons, toggles and sliders receive pointer events. Input
            // also needs an EventSystem in the scene, which this builder does not create.
            go.AddComponent<GraphicRaycaster>();

            return go;
        }

        /// <summary>
        /// 设置RectTransform
        /// </summary>
        private void SetupRectTransform(RectTransform rect, UUIProps props)
        {
            // Centre anchors and pivot make x and y offsets from the parent's centre, with Unity's
            // y axis pointing up. x=100, y=-50 puts the node's centre 100 right of and 50 below
            // the parent's centre. Because the two anchors are equal, sizeDelta is the node's
            // actual size.
            rect.anchoredPosition = new Vector2(props.x, props.y);
            rect.sizeDelta = new Vector2(props.width, props.height);
            rect.anchorMin = new Vector2(0.5f, 0.5f);
            rect.anchorMax = new Vector2(0.5f, 0.5f);
            rect.pivot = new Vector2(0.5f, 0.5f);
            // rotation is in degrees about Z, and a positive value turns the node
            // counter-clockwise on screen.
            rect.localRotation = Quaternion.Euler(0, 0, props.rotation);
            // Scale values are used as given, so 0 on either axis collapses the node.
            rect.localScale = new Vector3(props.scaleX, props.scaleY, 1);
        }

        /// <summary>
        /// 根据名称查找Sprite
        /// </summary>
        private Sprite LoadSprite(string spriteName)
        {
            // Tries three sources in order and returns the first hit: the mapping under the full
            // name, the mapping under the name without extension, then a folder and extension
            // search. A miss logs a warning and returns null, and callers fall back to colours.
            if (string.IsNullOrEmpty(spriteName))
            {
                return null;
            }

            // 1. 先尝试从映射表查找
            if (_textureMappings.TryGetValue(spriteName, out var assetPath))
            {
                // LoadAssetAtPath<Sprite> only finds textures imported as Sprite. A texture
                // imported as the default type returns null here.
                var sprite = AssetDatabase.LoadAssetAtPath<Sprite>(assetPath);
                if (sprite != null)
                {
                    Log($"从映射加载Sprite: {spriteName} -> {assetPath}");
                    return sprite;
                }
            }

            // 2. 尝试用不带扩展名的文件名查找（如"btn_close"）
            var nameWithoutExt = Path.GetFileNameWithoutExtension(spriteName);
            // Runs only when stripping changed the name: "ui/btn_close.png" tries the key
            // "btn_close". GetFileNameWithoutExtension also drops any folder part.
            if (!string.IsNullOrEmpty(nameWithoutExt) && nameWithoutExt != spriteName)
            {
                if (_textureMappings.TryGetValue(nameWithoutExt, out assetPath))
                {
                    var sprite = AssetDatabase.LoadAssetAtPath<Sprite>(assetPath);
                    if (sprite != null)
                    {
                        Log($"从映射加载Sprite（文件名）: {nameWithoutExt} -> {assetPath}");
                        return sprite;
                    }
                }
            }

            // 3. 尝试直接查找常见路径
            string[] searchPaths = new string[]
            {
                $"{Config.OUTPUT_FOLDER}/Textures/{spriteName}",
                $"{Config.OUTPUT_FOLDER}/Textures/{nameWithoutExt}",
                $"Assets/Textures/{spriteName}",
                $"Assets/Textures/{nameWithoutExt}",
                $"Assets/Resources/{spriteName}",
                $"Assets/Resources/{nameWithoutExt}",
                $"Assets/Sprites/{spriteName}",
                $"Assets/Sprites/{nameWithoutExt}",
                $"{spriteName}"
            };

            // Each of the nine base paths is tried with these six suffixes, up to 54 asset loads
            // for a sprite that is missing. The empty suffix covers names that already carry an
            // extension. The Config output textures folder is checked before the general folders,
            // so it wins.
            string[] extensions = { ".png", ".jpg", ".jpeg", ".gif", ".webp", "" };

            foreach (var path in searchPaths)
            {
                foreach (var ext in extensions)
                {
                    string fullPath = path + ext;
                    var sprite = AssetDatabase.LoadAssetAtPath<Sprite>(fullPath);
                    if (sprite != null)
                    {
                        Log($"直接加载Sprite: {fullPath}");
                        return sprite;
                    }
                }
            }

            Debug.LogWarning($"[PrefabBuilder] 找不到Sprite: {spriteName}");
            return null;
        }

        /// <summary>
        /// 加载默认字体
        /// </summary>
        private Font LoadDefaultFont()
        {
            // 尝试加载Arial字体
            var font = AssetDatabase.LoadAssetAtPath<Font>(DEFAULT_FONT_PATH);

            // Falls back to the first Font asset that AssetDatabase.FindAssets lists, then to the
            // built-in LegacyRuntime.ttf. This runs once per Text created, repeating the search
            // each time.
            if (font == null)
            {
                // 尝试加载任意字体
                string[] fontGuids = AssetDatabase.FindAssets("t:Font");
                if (fontGuids.Length > 0)
                {
                    string path = AssetDatabase.GUIDToAssetPath(fontGuids[0]);
                    font = AssetDatabase.LoadAssetAtPath<Font>(path);
                }
            }

            if (font == null)
            {
                // 使用Unity内置字体
                font = Resources.GetBuiltinResource<Font>("LegacyRuntime.ttf");
            }

            return font;
        }

        /// <summary>
        /// 解析颜色
        /// </summary>
        private Color ParseColor(string hexColor)
        {
            // Accepts whatever ColorUtility.TryParseHtmlString accepts, such as #RGB, #RRGGBB,
            // #RRGGBBAA and names like "red". Empty or unparsable input gives white, so a bad
            // colour renders untinted without any error.
            if (string.IsNullOrEmpty(hexColor))
            {
                return Color.white;
            }

            if (ColorUtility.TryParseHtmlString(hexColor, out Color color))
            {
                return color;
            }

            return Color.white;
        }

        /// <summary>
        /// 解析文本对齐
        /// </summary>
        private TextAnchor ParseTextAlignment(string align, string verticalAlign)
        {
            // 字符串格式: align="left|center|right", verticalAlign="top|center|bottom"
            // TextAnchor 组合: UpperLeft=0, UpperCenter=1, UpperRight=2, MiddleLeft=3, MiddleCenter=4, MiddleRight=5, LowerLeft=6, LowerCenter=7, LowerRight=8

            if (align == "left")
            {
                // Both strings match exactly and case-sensitively, so "Left" or null falls to
                // centre. align "right" with verticalAlign "bottom" gives LowerRight, while "left"
                // with any verticalAlign other than "top" or "bottom" gives MiddleLeft.
                switch (verticalAlign)
                {
                    case "top":
                        return TextAnchor.UpperLeft;
                    case "bottom":
                        return TextAnchor.LowerLeft;
                    default:
                        return TextAnchor.MiddleLeft;
                }
            }
            else if (align == "right")
            {
                switch (verticalAlign)
                {
                    case "top":
                        return TextAnchor.UpperRight;
                    case "bottom":
                        return TextAnchor.LowerRight;
                    default:
                        return TextAnchor.MiddleRight;
                }
            }
            else // center (default)
            {
                switch (verticalAlign)
                {
                    case "top":
                        return TextAnchor.UpperCenter;
                    case "bottom":
                        return TextAnchor.LowerCenter;
                    default:
                        return TextAnchor.MiddleCenter;
                }
            }
        }

        /// <summary>
        /// 解析锚点对齐（保留用于Layout组件）
        /// </summary>
        private TextAnchor ParseAnchor(int horizontalAlign, int verticalAlign)
        {
            // Integer codes: 0 means top or left, 2 means bottom or right, and anything else is
            // centre. (0, 2) gives LowerLeft; (1, 1) gives MiddleCenter.
            if (verticalAlign == 0) // top
            {
                switch (horizontalAlign)
                {
                    case 0: return TextAnchor.UpperLeft;
                    case 2: return TextAnchor.UpperRight;
                    default: return TextAnchor.UpperCenter;
                }
            }
            else if (verticalAlign == 2) // bottom
            {
                switch (horizontalAlign)
                {
                    case 0: return TextAnchor.LowerLeft;
                    case 2: return TextAnchor.LowerRight;
                    default: return TextAnchor.LowerCenter;
                }
            }
            else // center
            {
                switch (horizontalAlign)
                {
                    case 0: return TextAnchor.MiddleLeft;
                    case 2: return TextAnchor.MiddleRight;
                    default: return TextAnchor.MiddleCenter;
                }
            }
        }

        /// <summary>
        /// 解析过渡类型
        /// </summary>
        private Selectable.Transition ParseTransitionType(string transition)
        {
            // ToUpper makes matching case-insensitive, so "color" and "color_tint" both give
            // ColorTint. Null and unknown strings give None.
            switch (transition?.ToUpper())
            {
                case "COLOR":
                case "COLOR_TINT":
                    return Selectable.Transition.ColorTint;
                case "SPRITE_SWAP":
                    return Selectable.Transition.SpriteSwap;
                case "ANIMATION":
                    return Selectable.Transition.Animation;
                case "NONE":
                default:
                    return Selectable.Transition.None;
            }
        }

        /// <summary>
        /// 将Unity Editor完整路径转换为Assets相对路径
        /// </summary>
        private string ConvertToAssetPath(string fullPath)
        {
            // 查找 /Assets/ 或 \Assets\ 的位置
            if (fullPath.Contains("/Assets/"))
            {
                // Keeps everything from the first separated Assets folder onward; index + 1 skips
                // the leading slash. "/proj/Assets/UI/a.png" becomes "Assets/UI/a.png". A path
                // already starting with "Assets/" has no leading separator and is returned
                // unchanged.
                int index = fullPath.IndexOf("/Assets/");
                // 返回 Assets/AlraVan_Generated/Textures/xxx.png
                return fullPath.Substring(index + 1);
            }
            else if (fullPath.Contains("\\Assets\\"))
            {
                // Backslash form: "C:\Proj\Assets\UI\a.png" becomes "Assets/UI/a.png", with the
                // separators turned into forward slashes.
                int index = fullPath.IndexOf("\\Assets\\");
                // 返回 Assets/AlraVan_Generated/Textures/xxx.png，但使用正斜杠
                return fullPath.Substring(index + 1).Replace("\\", "/");
            }

            // 如果没有找到，直接返回原始路径
            return fullPath;
        }

        /// <summary>
        /// 确保目录存在
        /// </summary>
        private void EnsureDirectoryExists(string path)
        {
            // "Assets/UI/Login.prefab" gives "Assets/UI", and CreateDirectory makes every missing
            // level. A bare file name gives an empty directory, for which CreateDirectory throws;
            // BuildFromUUI catches that as a failed build.
            string directory = Path.GetDirectoryName(path);
            if (!Directory.Exists(directory))
            {
                Directory.CreateDirectory(directory);
            }
        }

        /// <summary>
        /// 保存Prefab
        /// </summary>
        private string SavePrefab(GameObject go, string outputPath)
        {
            // The directory is unaffected by the added extension, so the earlier
            // EnsureDirectoryExists still applies. The returned path includes ".prefab", so
            // result.prefabPath can differ from options.OutputPath.
            if (!outputPath.EndsWith(".prefab"))
            {
                outputPath += ".prefab";
            }

            // Returns null when the save fails. The scene object is then left to the caller, which
            // fails the build and removes it.
            var prefab = PrefabUtility.SaveAsPrefabAsset(go, outputPath);
            if (prefab != null)
            {
                // Destroying the scene instance leaves only the asset, and Refresh makes the
                // AssetDatabase pick up the new file.
                UnityEngine.Object.DestroyImmediate(go);
                AssetDatabase.Refresh();
                return outputPath;
            }

            return null;
        }
    }
}
