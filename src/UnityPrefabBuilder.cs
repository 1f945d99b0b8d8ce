/*
 * Builds a Unity UI GameObject tree in the editor from a UnityPrefabNode description and, when an
 * output path is given, saves it as a prefab asset. BuildFromUnityPrefab resets the per-build
 * state and calls CreateNode, which recurses depth-first: each node gets a RectTransform, then its
 * components, then its children, and finally ScrollRect and Toggle wiring that needs those
 * children to exist. PreProcessComponents reorders each node's component list so an Image comes
 * before any Button or InputField. The executors then run in that order and pass the Image forward
 * through a per-node ExecutionContext, so the later component reuses it as its target graphic.
 * Missing sprites, prefabs and fonts fall back to colored placeholders, lookups or built-in assets
 * and are recorded in BuildStats rather than stopping the build.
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
    /// Each build overwrites _stats, _textureMappings and _rootNode, so an instance serves one
    /// build at a time and can be reused for the next one.
    /// </summary>
    public class UnityPrefabBuilder
    {
        private const bool DEBUG = false;

        /// <summary>
        /// Counters and messages for the current build; the same object is handed out as
        /// BuildResult.stats, so entries added after the result is created still show up there.
        /// </summary>
        private BuildStats _stats;
        /// <summary>
        /// Maps sprite names to asset paths and is consulted first by LoadSprite;
        /// BuildFromUnityPrefab replaces a null mapping with an empty dictionary, so it is never
        /// null during a build.
        /// </summary>
        private Dictionary<string, string> _textureMappings;
        /// <summary>
        /// Root of the tree being built, kept in a field so the catch block in BuildFromUnityPrefab
        /// can destroy a partly built tree.
        /// </summary>
        private GameObject _rootNode;

        /// <summary>
        /// Ordered list of steps for one node; CreateNode executes the steps in list order, and
        /// that order is what lets a Button or InputField see an Image made before it.
        /// </summary>
        private class ComponentProcessPlan
        {
            public List<ComponentProcessStep> Steps = new List<ComponentProcessStep>();
        }

        /// <summary>
        /// Type selects the executor by exact name, CompData is the untouched source entry, and
        /// Dependencies carries values computed during preprocessing; it is null for steps added
        /// outside the Button/InputField loop.
        /// </summary>
        private class ComponentProcessStep
        {
            public string Type;
            public UnityComponent CompData;
            public Dictionary<string, object> Dependencies;
        }

        /// <summary>
        /// Created fresh for each node's plan, so LastCreatedImage never carries over from one node
        /// to another.
        /// </summary>
        private class ExecutionContext
        {
            /// <summary>
            /// Set by ImageStepExecutor and read by the Button and InputField executors; it stays
            /// null when no Image step ran first, when that step threw, or when its component data
            /// was null.
            /// </summary>
            public Image LastCreatedImage { get; set; }
            /// <summary>
            /// Keyed by step type name, so a second entry under the same key replaces the first;
            /// only "Image" is written by the executors shown here.
            /// </summary>
            public Dictionary<string, Component> CreatedComponents { get; } = new Dictionary<string, Component>();

            public void SetComponent<T>(string key, T component) where T : Component
            {
                CreatedComponents[key] = component;
            }
        }

        /// <summary>
        /// One implementation per step type; the builder is passed in because the nested executors
        /// call its private methods directly.
        /// </summary>
        private interface IComponentStepExecutor
        {
            void Execute(UnityPrefabBuilder builder, GameObject go, ComponentProcessStep step, ExecutionContext context);
        }

        private class ImageStepExecutor : IComponentStepExecutor
        {
            public void Execute(UnityPrefabBuilder builder, GameObject go, ComponentProcessStep step, ExecutionContext context)
            {
                // The Image is stored before any later step runs, which is why
                // PreProcessComponents puts the Image step first whenever a Button or InputField
                // is present.
                Image img = builder.ExecuteImageStep(go, step.CompData);
                context.LastCreatedImage = img;
                context.SetComponent("Image", img);
            }
        }

        private class ButtonStepExecutor : IComponentStepExecutor
        {
            public void Execute(UnityPrefabBuilder builder, GameObject go, ComponentProcessStep step, ExecutionContext context)
            {
                // Defaults to single-image mode when the step has no Dependencies or no flag; a
                // non-bool value makes the cast throw, and CreateNode catches and logs that per
                // step.
                bool hasMultiStates = false;
                if (step.Dependencies != null && step.Dependencies.TryGetValue("hasMultiStates", out var val))
                    hasMultiStates = (bool)val;
                // A null LastCreatedImage is not an error here: AddButtonComponentWithImage then
                // adds its own fallback Image.
                builder.ExecuteButtonStep(go, step.CompData, context.LastCreatedImage, hasMultiStates);
            }
        }

        private class ToggleStepExecutor : IComponentStepExecutor
        {
            public void Execute(UnityPrefabBuilder builder, GameObject go, ComponentProcessStep step, ExecutionContext context)
            {
                // Null props are replaced with a default props object, so the toggle reads that
                // object's default values instead of throwing.
                builder.AddToggleComponent(go, step.CompData.props ?? new UnityComponentProps());
            }
        }

        private class SliderStepExecutor : IComponentStepExecutor
        {
            public void Execute(UnityPrefabBuilder builder, GameObject go, ComponentProcessStep step, ExecutionContext context)
            {
                // Like the Toggle executor, this calls the builder method directly and skips the
                // AddComponent switch.
                builder.AddSliderComponent(go, step.CompData.props ?? new UnityComponentProps());
            }
        }

        private class InputFieldStepExecutor : IComponentStepExecutor
        {
            public void Execute(UnityPrefabBuilder builder, GameObject go, ComponentProcessStep step, ExecutionContext context)
            {
                // Can be null when the node has no Image component;
                // AddInputFieldComponentWithImage then creates a fallback Image.
                Image img = context.LastCreatedImage;
                builder.AddInputFieldComponentWithImage(go, step.CompData.props ?? new UnityComponentProps(), img);
            }
        }

        private class DefaultStepExecutor : IComponentStepExecutor
        {
            public void Execute(UnityPrefabBuilder builder, GameObject go, ComponentProcessStep step, ExecutionContext context)
            {
                // Handles every type without its own executor, e.g. Text, Canvas or LayoutGroup
                // entries; unknown types end as warnings inside AddComponent, not exceptions.
                builder.AddComponent(go, step.CompData);
            }
        }

        /// <summary>
        /// Lookup uses the default ordinal, case-sensitive string comparer, so a step type of
        /// "image" falls through to the default executor.
        /// </summary>
        private readonly Dictionary<string, IComponentStepExecutor> _stepExecutors;
        private readonly IComponentStepExecutor _defaultExecutor = new DefaultStepExecutor();

        public UnityPrefabBuilder()
        {
            // Only these five types get special handling; every other type goes to
            // _defaultExecutor.
            _stepExecutors = new Dictionary<string, IComponentStepExecutor>
            {
                { "Image", new ImageStepExecutor() },
                { "Button", new ButtonStepExecutor() },
                { "Toggle", new ToggleStepExecutor() },
                { "Slider", new SliderStepExecutor() },
                { "InputField", new InputFieldStepExecutor() }
            };
        }

        /// <summary>
        /// 从UnityPrefab数据构建GameObject
        /// </summary>
        public BuildResult BuildFromUnityPrefab(UnityPrefabNode prefabData, BuildOptions options)
        {
            // Log has an empty body, so these progress messages produce no output; only Debug
            // calls and BuildStats record anything.
            Log("========================================");
            Log("BuildFromUnityPrefab() 开始");
            
            // Stats, mappings and the root are replaced on every call, so nothing from an earlier
            // build carries over.
            _stats = new BuildStats();
            // Substituting an empty dictionary lets LoadSprite call TryGetValue without null
            // checks.
            _textureMappings = options.TextureMappings ?? new Dictionary<string, string>();
            _rootNode = null;
            
            // The result is created before the try so the catch block can still return it with the
            // collected stats.
            var result = new BuildResult { stats = _stats };
            
            try
            {
                // A null root is turned into an exception so it takes the same error path as other
                // build failures: recorded in stats, logged, and success set to false.
                if (prefabData == null)
                {
                    throw new Exception("预制体数据无效:节点为空");
                }
                
                // 递归创建节点树
                _rootNode = CreateNode(prefabData, null);
                
                // 如果指定了输出路径,保存为Prefab
                if (!string.IsNullOrEmpty(options.OutputPath))
                {
                    // Creates the folder on disk for the part of OutputPath before its file name,
                    // e.g. "Assets/UI" for "Assets/UI/Panel.prefab", before SavePrefab writes
                    // there.
                    EnsureDirectoryExists(options.OutputPath);
                    // On success SavePrefab destroys the scene object, and only the asset at the
                    // returned path remains. A null return means the save failed and fails the
                    // build.
                    result.prefabPath = SavePrefab(_rootNode, options.OutputPath)
                        ?? throw new Exception($"保存预制体失败: {options.OutputPath}");
                    result.success = true;
                }
                else
                {
                    result.success = true;
                }
                
                // After a successful save this refers to the object SavePrefab destroyed, so
                // Unity's null comparison on rootNode reports null; without an output path it is
                // the live scene object.
                result.rootNode = _rootNode;
                
                Log($"BuildFromUnityPrefab() 完成, nodesCreated: {_stats.nodesCreated}");
            }
            catch (Exception ex)
            {
                // Component and child failures are caught inside CreateNode, so exceptions
                // reaching here come mainly from a null root, a failed save, or setup code outside
                // those inner try blocks.
                _stats.AddError("build", ex.Message, ex.StackTrace);
                Debug.LogError($"[UnityPrefabBuilder] 构建失败: {ex.Message}");
                // Destroys the partial tree so a failed build leaves no object behind in the
                // scene; a failed save returns before SavePrefab destroys anything, so the object
                // is still live here.
                if (_rootNode != null)
                    UnityEngine.Object.DestroyImmediate(_rootNode);
                result.success = false;
            }
            
            return result;
        }

        /// <summary>
        /// 递归创建GameObject节点
        /// </summary>
        private GameObject CreateNode(UnityPrefabNode nodeData, GameObject parent)
        {
            // Both callers already skip null nodes, so this only guards direct calls with null.
            if (nodeData == null)
            {
                Debug.LogWarning("[UnityPrefabBuilder] CreateNode: nodeData is null");
                return null;
            }

            // A prefab reference takes priority: the node's name, components and children are
            // ignored and only its rectTransform data is applied to the instance.
            if (!string.IsNullOrEmpty(nodeData.prefab))
            {
                return CreatePrefabNode(nodeData, parent);
            }

            // Empty or null names become "Node", so the GameObject always has a name to log and to
            // feed into GetFallbackColor's keyword matching.
            string nodeName = string.IsNullOrEmpty(nodeData.name) ? "Node" : nodeData.name;
            
            // 创建GameObject
            GameObject go = new GameObject(nodeName);
            
            // 设置父节点
            if (parent != null)
            {
                // Passing false keeps the new object's local position, rotation and scale as they
                // are instead of adjusting them to preserve a world position.
                go.transform.SetParent(parent.transform, false);
            }
            
            // 添加RectTransform
            RectTransform rect = go.AddComponent<RectTransform>();
            
            // If layout data throws, the node is still kept with a centered 100×100 box and
            // centered pivot, so one bad rectTransform does not drop the node or its children.
            try
            {
                // 设置RectTransform
                SetupRectTransform(rect, nodeData.rectTransform);
            }
            catch (Exception ex)
            {
                Debug.LogWarning($"[UnityPrefabBuilder] SetupRectTransform failed for node '{nodeName}': {ex.Message}");
                // 使用默认值
                rect.anchoredPosition = Vector2.zero;
                rect.sizeDelta = new Vector2(100, 100);
                rect.anchorMin = new Vector2(0.5f, 0.5f);
                rect.anchorMax = new Vector2(0.5f, 0.5f);
                rect.pivot = new Vector2(0.5f, 0.5f);
            }
            
            // 先分析组件列表是否需要重排
            if (nodeData.components != null)
            {
                try
                {
                    // Reorders the raw list so an Image runs before the Button or InputField that
                    // reuses it; see PreProcessComponents for the exact order.
                    var plan = PreProcessComponents(nodeData.components);
                    var context = new ExecutionContext();
                    // Each step has its own try, so one failing component is logged and the
                    // remaining steps of the node still run.
                    foreach (var step in plan.Steps)
                    {
                        try
                        {
                            // Step types without a registered executor go to the default executor,
                            // which routes them through the AddComponent switch.
                            if (!_stepExecutors.TryGetValue(step.Type, out var executor))
                                executor = _defaultExecutor;
                            executor.Execute(this, go, step, context);
                        }
                        catch (Exception compEx)
                        {
                            Debug.LogWarning($"[UnityPrefabBuilder] Failed to execute step '{step.Type}' in node '{nodeName}': {compEx.Message}");
                        }
                    }
                }
                catch (Exception ex)
                {
                    Debug.LogWarning($"[UnityPrefabBuilder] Failed to preprocess components in node '{nodeName}': {ex.Message}");
                }
            }
            
            // Counted once the components have run, even if some steps failed.
            _stats.nodesCreated++;
            Log($"创建节点: {nodeName}");
            
            // 递归创建子节点
            if (nodeData.children != null)
            {
                // Children are built in array order after the parent's components, so objects
                // created by components (slider parts, input text) come before the data children
                // among the siblings.
                for (int i = 0; i < nodeData.children.Length; i++)
                {
                    // A child that throws is logged and skipped, and the loop moves on to the next
                    // child; its partial objects are not removed.
                    try
                    {
                        var child = nodeData.children[i];
                        if (child != null)
                        {
                            CreateNode(child, go);
                        }
                        else
                        {
                            Debug.LogWarning($"[UnityPrefabBuilder] Child[{i}] is null in node '{nodeName}'");
                        }
                    }
                    catch (Exception ex)
                    {
                        Debug.LogWarning($"[UnityPrefabBuilder] Failed to create child[{i}] in node '{nodeName}': {ex.Message}");
                    }
                }
            }
            
            // Both wiring passes look up children by name, so they must run after the child loop;
            // before it the Viewport, Background and Checkmark objects would not exist yet.
            SetupScrollRectReferences(go);
            
            SetupToggleReferences(go);
            
            return go;
        }

        /// <summary>
        /// 从预制体模板创建节点 (prefab字段)
        /// </summary>
        private GameObject CreatePrefabNode(UnityPrefabNode nodeData, GameObject parent)
        {
            string prefabName = nodeData.prefab;
            // The prefab name is used verbatim as a file name, e.g. "Header" becomes
            // Config.OUTPUT_FOLDER + "/Prefabs/Header.prefab"; subfolders in the name become part
            // of the path.
            string prefabPath = Config.OUTPUT_FOLDER + "/Prefabs/" + prefabName + ".prefab";

            GameObject prefab = AssetDatabase.LoadAssetAtPath<GameObject>(prefabPath);
            // A missing prefab does not fail the build: a half-transparent magenta placeholder
            // named "[Prefab:name]" takes its place and a warning is recorded.
            if (prefab == null)
            {
                Debug.LogWarning($"[UnityPrefabBuilder] 未找到预制体: {prefabName}，路径: {prefabPath}，创建占位节点");
                
                var go = new GameObject($"[Prefab:{prefabName}]");
                if (parent != null)
                    go.transform.SetParent(parent.transform, false);
                
                var rect = go.AddComponent<RectTransform>();
                // This call sits outside any try here, so an exception from it propagates to
                // CreateNode's caller.
                SetupRectTransform(rect, nodeData.rectTransform);
                
                var img = go.AddComponent<Image>();
                img.color = new Color(1f, 0f, 1f, 0.5f);
                
                _stats.nodesCreated++;
                // The placeholder counts both as a created node and as a warning, so nodesCreated
                // includes placeholders.
                _stats.AddWarning("prefab", $"Prefab not found: {prefabName}");
                
                return go;
            }

            try
            {
                // InstantiatePrefab keeps the instance linked to its prefab asset, so the saved
                // result contains a nested prefab reference rather than a plain copy.
                var prefabInstance = (GameObject)PrefabUtility.InstantiatePrefab(prefab);
                if (prefabInstance == null)
                    throw new Exception("Failed to instantiate prefab");

                if (parent != null)
                    prefabInstance.transform.SetParent(parent.transform, false);

                // A prefab whose root has no RectTransform keeps its own transform untouched, and
                // the node's rectTransform data is ignored.
                var rect = prefabInstance.GetComponent<RectTransform>();
                if (rect != null)
                {
                    SetupRectTransform(rect, nodeData.rectTransform);
                }

                _stats.nodesCreated++;
                Log($"实例化预制体: {prefabName}");
                return prefabInstance;
            }
            catch (Exception ex)
            {
                // Instantiation failures are recorded as errors, unlike the missing-prefab case,
                // which is only a warning.
                Debug.LogError($"[UnityPrefabBuilder] 实例化预制体失败: {prefabName}, 错误: {ex.Message}");
                _stats.AddError("prefab", $"Failed to instantiate prefab: {prefabName}", ex.StackTrace);
                
                // This placeholder has no Image, so unlike the missing-prefab placeholder it draws
                // nothing.
                var go = new GameObject($"[Prefab Error:{prefabName}]");
                if (parent != null)
                    go.transform.SetParent(parent.transform, false);
                
                var rect = go.AddComponent<RectTransform>();
                SetupRectTransform(rect, nodeData.rectTransform);
                
                _stats.nodesCreated++;
                return go;
            }
        }

        /// <summary>
        /// Builds the step order for one node. With no Button or InputField the steps keep the
        /// source order; otherwise the Image comes first, then each Button or InputField in source
        /// order, then everything else in source order. Example: [Button, Text, Image] becomes
        /// Image, Button, Text. With several Images only the last one is moved to the front, so
        /// [Image A, Button, Image B] becomes Image B, Button, Image A.
        /// </summary>
        private ComponentProcessPlan PreProcessComponents(UnityComponent[] components)
        {
            var plan = new ComponentProcessPlan();
            
            // An empty or null list yields an empty plan, so CreateNode runs no steps.
            if (components == null || components.Length == 0)
                return plan;

            // The component types that reuse a preceding Image as their target graphic.
            var uiComponentTypes = new HashSet<string> { "Button", "InputField" };
            
            UnityComponent imageComponent = null;
            int imageIndex = -1;
            var uiComponents = new List<(int index, UnityComponent comp)>();

            for (int i = 0; i < components.Length; i++)
            {
                var comp = components[i];
                // Null entries are skipped here and in both later passes, so they never become
                // steps.
                if (comp == null) continue;

                if (comp.type == "Image")
                {
                    // Overwritten on every match, so only the last Image in the list is tracked.
                    imageComponent = comp;
                    imageIndex = i;
                }
                else if (uiComponentTypes.Contains(comp.type))
                {
                    uiComponents.Add((i, comp));
                }
            }

            // Without a Button or InputField nothing depends on an Image, so the source order is
            // kept unchanged.
            if (uiComponents.Count == 0)
            {
                foreach (var comp in components)
                {
                    if (comp != null)
                        plan.Steps.Add(new ComponentProcessStep { Type = comp.type, CompData = comp });
                }
                return plan;
            }

            // Indices already placed in the plan, used by the final pass so no entry is added
            // twice.
            var processedIndices = new HashSet<int>();

            if (imageComponent != null)
            {
                plan.Steps.Add(new ComponentProcessStep { Type = "Image", CompData = imageComponent });
                processedIndices.Add(imageIndex);
                Log($"[PreProcess] 添加Image步骤(index={imageIndex})");
            }

            foreach (var (index, comp) in uiComponents)
            {
                var deps = new Dictionary<string, object>();
                
                if (comp.type == "Button")
                {
                    // True whenever a spriteStates object exists, even if all of its sprite names
                    // are empty; SetupButtonSpriteStates then simply finds nothing to load.
                    bool hasMultiStates = comp.props?.spriteStates != null;
                    deps["hasMultiStates"] = hasMultiStates;
                    Log($"[PreProcess] Button步骤: hasMultiStates={hasMultiStates}");
                }
                
                // InputField steps also get a Dependencies dictionary, but it stays empty.
                plan.Steps.Add(new ComponentProcessStep { Type = comp.type, CompData = comp, Dependencies = deps });
                processedIndices.Add(index);
            }

            // Everything not yet placed keeps its original relative order, including Images other
            // than the last one.
            for (int i = 0; i < components.Length; i++)
            {
                if (!processedIndices.Contains(i) && components[i] != null)
                {
                    plan.Steps.Add(new ComponentProcessStep { Type = components[i].type, CompData = components[i] });
                }
            }

            return plan;
        }

        /// <summary>
        /// 执行Image步骤
        /// </summary>
        private Image ExecuteImageStep(GameObject go, UnityComponent compData)
        {
            // A null entry produces no Image, and the Image executor then stores null as
            // LastCreatedImage.
            if (compData == null) return null;
            
            // Null props are replaced by a default object so the property reads below do not need
            // null checks.
            var props = compData.props ?? new UnityComponentProps();
            var image = go.AddComponent<Image>();
            bool spriteLoaded = false;
            
            if (!string.IsNullOrEmpty(props.sprite))
            {
                Sprite sprite = LoadSprite(props.sprite);
                if (sprite != null)
                {
                    image.sprite = sprite;
                    spriteLoaded = true;
                }
                else
                {
                    Debug.LogWarning($"[UnityPrefabBuilder] 无法加载Sprite: {props.sprite}");
                    _stats.AddWarning("sprite", $"Failed to load sprite: {props.sprite}");
                }
            }
            
            // The props color is only used when a sprite loaded; without a sprite the color comes
            // from GetFallbackColor and any color in props is ignored. Example: a sprite-less node
            // named "CloseButton" gets the color for the cancel/delete/close/remove keywords.
            if (!spriteLoaded)
            {
                image.color = GetFallbackColor(go.name, "Image");
            }
            else
            {
                image.color = ParseColor(props);
            }
            
            // With no imageType the Image keeps its component default type, and none of the fill
            // settings below are applied.
            if (!string.IsNullOrEmpty(props.imageType))
            {
                image.type = ParseImageType(props.imageType);
                
                // Fill settings apply only to Filled images; for Simple, Sliced or Tiled they are
                // skipped.
                if (image.type == Image.Type.Filled)
                {
                    if (!string.IsNullOrEmpty(props.fillMethod))
                        image.fillMethod = ParseFillMethod(props.fillMethod);
                    // The origin is mapped according to the fillMethod string, so with an empty
                    // fillMethod the radial origin table in ParseFillOrigin is used.
                    if (!string.IsNullOrEmpty(props.fillOrigin))
                        image.fillOrigin = ParseFillOrigin(props.fillMethod, props.fillOrigin);
                    image.fillAmount = props.fillAmount;
                }
            }
            
            // Copied as given, so props decides whether the image blocks UI raycasts.
            image.raycastTarget = props.raycastTarget;
            
            _stats.componentsCreated++;
            Log($"[ExecuteImageStep] 创建Image组件");
            
            return image;
        }

        /// <summary>
        /// 执行Button步骤(使用已有Image)
        /// </summary>
        private void ExecuteButtonStep(GameObject go, UnityComponent compData, Image existingImage, bool hasMultiStates)
        {
            if (compData == null) return;
            var props = compData.props ?? new UnityComponentProps();
            
            // Three modes: an existing Image with sprite states, an existing Image without them,
            // and no Image, where a fallback Image is added.
            if (existingImage != null)
            {
                // Both branches call the same method and differ only in the flag, which gates
                // sprite-state setup.
                if (hasMultiStates)
                {
                    Log($"[ExecuteButtonStep] Button模式: 多图模式");
                    AddButtonComponentWithImage(go, props, existingImage, true);
                }
                else
                {
                    Log($"[ExecuteButtonStep] Button模式: 单图模式");
                    AddButtonComponentWithImage(go, props, existingImage, false);
                }
            }
            else
            {
                Log($"[ExecuteButtonStep] Button模式: 无图模式(视觉回退)");
                AddButtonComponentWithImage(go, props, null, false);
            }
        }

        /// <summary>
        /// 添加组件
        /// </summary>
        private void AddComponent(GameObject go, UnityComponent compData)
        {
            // Entries without a type are dropped silently, without a warning.
            if (compData == null || string.IsNullOrEmpty(compData.type))
                return;

            string type = compData.type;
            var props = compData.props ?? new UnityComponentProps();

            // Matching is exact and case-sensitive; Image, Button and InputField are not handled
            // here because they are always dispatched to their own executors.
            switch (type)
            {
                case "Text":
                    AddTextComponent(go, props);
                    break;
                    
                case "Toggle":
                    AddToggleComponent(go, props);
                    break;
                    
                case "Slider":
                    AddSliderComponent(go, props);
                    break;
                    
                case "Canvas":
                    AddCanvasComponent(go, props);
                    break;
                    
                case "CanvasScaler":
                    AddCanvasScalerComponent(go, props);
                    break;
                    
                case "GraphicRaycaster":
                    // Added with default settings; no props are read for this type.
                    go.AddComponent<GraphicRaycaster>();
                    _stats.componentsCreated++;
                    break;
                    
                case "ScrollRect":
                    AddScrollRectComponent(go, props);
                    break;
                    
                case "Mask":
                    AddMaskComponent(go, props);
                    break;
                    
                case "HorizontalLayoutGroup":
                    AddHorizontalLayoutGroup(go, props);
                    break;
                    
                case "VerticalLayoutGroup":
                    AddVerticalLayoutGroup(go, props);
                    break;
                    
                case "ContentSizeFitter":
                    AddContentSizeFitter(go, props);
                    break;
                    
                // Unknown types add a warning and leave the GameObject unchanged, so building
                // continues.
                default:
                    Log($"未知组件类型: {type}");
                    _stats.AddWarning("component", $"Unknown component type: {type}");
                    break;
            }
        }

        /// <summary>
        /// 添加Text组件
        /// </summary>
        private void AddTextComponent(GameObject go, UnityComponentProps props)
        {
            var text = go.AddComponent<Text>();
            // A null text becomes an empty string.
            text.text = props.text ?? "";
            // Non-positive sizes fall back to 24, so a missing fontSize of 0 still gives readable
            // text.
            text.fontSize = props.fontSize > 0 ? props.fontSize : 24;
            // A colorArray of four or more values wins over the hex color string; see the props
            // overload of ParseColor.
            text.color = ParseColor(props);
            text.alignment = ParseTextAlignment(props.alignment);
            // Unrecognized or missing style names give FontStyle.Normal.
            text.fontStyle = ParseFontStyle(props.fontStyle);
            
            // 加载默认字体
            text.font = LoadDefaultFont();
            
            // LoadDefaultFont runs a fresh lookup on every Text component, since fonts are not
            // cached between calls.
            _stats.componentsCreated++;
        }

        /// <summary>
        /// 添加Button组件(使用已有Image)
        /// </summary>
        private void AddButtonComponentWithImage(GameObject go, UnityComponentProps props, Image existingImage, bool hasMultiStates)
        {
            // Reusing the Image from the preceding Image step keeps the button's sprite and color.
            Image buttonImage = existingImage;
            
            // 如果Button没有已创建的Image组件,需要创建回退Image(视觉回退)
            if (buttonImage == null)
            {
                // The fallback color is picked from the node name first, e.g. "ConfirmButton"
                // matches "confirm", and from the Button type color otherwise.
                buttonImage = go.AddComponent<Image>();
                buttonImage.color = GetFallbackColor(go.name, "Button");
                Log($"[AddButtonComponentWithImage] 创建回退Image组件");
            }
            
            var button = go.AddComponent<Button>();
            // Setting targetGraphic tells the button which graphic to tint or swap on state
            // changes.
            button.targetGraphic = buttonImage;
            // Copied directly, so props decides whether the button starts interactable.
            button.interactable = props.interactable;
            
            // 多图状态模式: 使用SpriteSwap
            if (hasMultiStates && props.spriteStates != null)
            {
                // Both the flag and a non-null spriteStates are required; the flag alone comes
                // from preprocessing and only reflects the same null check.
                SetupButtonSpriteStates(button, props.spriteStates);
                Log($"[AddButtonComponentWithImage] 设置多状态切图");
            }
            
            // A fallback Image added above is not counted separately; each button adds one to
            // componentsCreated.
            _stats.componentsCreated++;
        }

        /// <summary>
        /// 设置Button的SpriteSwap状态
        /// </summary>
        private void SetupButtonSpriteStates(Button button, SpriteStates spriteStates)
        {
            // The normal sprite is not part of a SpriteState: it is written to the target Image
            // itself, while the other three states go into this struct.
            var spriteState = new SpriteState();
            bool hasAnyState = false;
            
            if (!string.IsNullOrEmpty(spriteStates.normal))
            {
                Sprite normalSprite = LoadSprite(spriteStates.normal);
                if (normalSprite != null)
                {
                    var img = button.targetGraphic as Image;
                    // The normal sprite is applied only when the target graphic is an Image;
                    // otherwise it is loaded and then dropped.
                    if (img != null)
                    {
                        img.sprite = normalSprite;
                        hasAnyState = true;
                    }
                }
            }
            
            if (!string.IsNullOrEmpty(spriteStates.highlighted))
            {
                Sprite highlightedSprite = LoadSprite(spriteStates.highlighted);
                if (highlightedSprite != null)
                {
                    spriteState.highlightedSprite = highlightedSprite;
                    hasAnyState = true;
                }
            }
            
            if (!string.IsNullOrEmpty(spriteStates.pressed))
            {
                Sprite pressedSprite = LoadSprite(spriteStates.pressed);
                if (pressedSprite != null)
                {
                    spriteState.pressedSprite = pressedSprite;
                    hasAnyState = true;
                }
            }
            
            if (!string.IsNullOrEmpty(spriteStates.disabled))
            {
                Sprite disabledSprite = LoadSprite(spriteStates.disabled);
                if (disabledSprite != null)
                {
                    spriteState.disabledSprite = disabledSprite;
                    hasAnyState = true;
                }
            }
            
            // The transition switches to SpriteSwap only if at least one sprite loaded; otherwise
            // the button keeps Unity's default ColorTint transition. If only the normal sprite
            // loaded, SpriteSwap is set with empty state sprites.
            if (hasAnyState)
            {
                button.transition = Selectable.Transition.SpriteSwap;
                button.spriteState = spriteState;
                Log($"[SetupButtonSpriteStates] 设置为SpriteSwap模式");
            }
        }

        /// <summary>
        /// 添加Toggle组件
        /// </summary>
        private void AddToggleComponent(GameObject go, UnityComponentProps props)
        {
            var toggle = go.AddComponent<Toggle>();
            // Background and checkmark references are not set here; SetupToggleReferences wires
            // them after the node's children exist.
            toggle.isOn = props.isOn;

            _stats.componentsCreated++;
        }

        /// <summary>
        /// 添加Slider组件
        /// </summary>
        private void AddSliderComponent(GameObject go, UnityComponentProps props)
        {
            var slider = go.AddComponent<Slider>();
            // Set before any range is configured, so the slider's default 0 to 1 range applies and
            // Slider clamps values outside it.
            slider.value = props.value;
            // Unrecognized direction names default to LeftToRight.
            slider.direction = ParseSliderDirection(props.direction);
            
            // The three helpers add the Background, Fill Area and Handle Slide Area children in
            // that order, so later siblings draw over earlier ones.
            CreateSliderBackground(go, slider);
            CreateSliderFillArea(go, slider);
            CreateSliderHandleArea(go, slider);

            _stats.componentsCreated++;
        }

        /// <summary>
        /// 添加InputField组件(使用已有Image)
        /// </summary>
        private void AddInputFieldComponentWithImage(GameObject go, UnityComponentProps props, Image existingImage)
        {
            // Reusing the Image from the preceding Image step keeps that image as the field's
            // background.
            Image fieldImage = existingImage;
            
            // 如果没有已创建的Image组件，创建回退Image
            if (fieldImage == null)
            {
                fieldImage = go.AddComponent<Image>();
                fieldImage.color = GetFallbackColor(go.name, "InputField");
                Log($"[AddInputFieldComponentWithImage] 创建回退Image组件");
            }
            
            var inputField = go.AddComponent<InputField>();
            // The target graphic is what the field tints on hover and selection.
            inputField.targetGraphic = fieldImage;

            // 设置文本
            CreateInputFieldText(go, inputField, props);

            // Text and Placeholder children are added before the node's data children, since
            // components run before the child loop.
            _stats.componentsCreated++;
        }

        /// <summary>
        /// 添加Canvas组件
        /// </summary>
        private void AddCanvasComponent(GameObject go, UnityComponentProps props)
        {
            var canvas = go.AddComponent<Canvas>();
            // Unrecognized or missing mode names give ScreenSpaceOverlay.
            canvas.renderMode = ParseRenderMode(props.renderMode);
            _stats.componentsCreated++;
        }

        /// <summary>
        /// 添加CanvasScaler组件
        /// </summary>
        private void AddCanvasScalerComponent(GameObject go, UnityComponentProps props)
        {
            var scaler = go.AddComponent<CanvasScaler>();
            // Unrecognized or missing mode names give ScaleWithScreenSize.
            scaler.uiScaleMode = ParseScaleMode(props.uiScaleMode);
            if (props.referenceResolution != null)
            {
                // Each axis is kept at 1 or more, e.g. (0, 1080) becomes (1, 1080); without
                // referenceResolution the scaler keeps its component default.
                scaler.referenceResolution = new Vector2(
                    Mathf.Max(1, props.referenceResolution.x),
                    Mathf.Max(1, props.referenceResolution.y)
                );
            }
            _stats.componentsCreated++;
        }

        /// <summary>
        /// 添加ScrollRect组件
        /// </summary>
        private void AddScrollRectComponent(GameObject go, UnityComponentProps props)
        {
            var scrollRect = go.AddComponent<ScrollRect>();
            scrollRect.horizontal = props.horizontal;
            scrollRect.vertical = props.vertical;
            // Unrecognized names give Elastic.
            scrollRect.movementType = ParseMovementType(props.movementType);
            scrollRect.inertia = props.inertia;
            // Kept within 0 to 1, e.g. 1.5 becomes 1.
            scrollRect.decelerationRate = Mathf.Clamp(props.decelerationRate, 0f, 1f);
            // Kept at 0.01 or more, so zero or negative input still scrolls, e.g. -5 becomes 0.01.
            scrollRect.scrollSensitivity = Mathf.Max(0.01f, props.scrollSensitivity);
            // Viewport and content are left unset here and are assigned later by
            // SetupScrollRectReferences.
            _stats.componentsCreated++;
        }

        /// <summary>
        /// 添加Mask组件
        /// </summary>
        private void AddMaskComponent(GameObject go, UnityComponentProps props)
        {
            var mask = go.AddComponent<Mask>();
            // Decides whether the masking graphic itself is drawn; the mask needs a Graphic on the
            // same object to clip against.
            mask.showMaskGraphic = props.showMaskGraphic;
            _stats.componentsCreated++;
        }

        /// <summary>
        /// 添加HorizontalLayoutGroup组件
        /// </summary>
        private void AddHorizontalLayoutGroup(GameObject go, UnityComponentProps props)
        {
            var layout = go.AddComponent<HorizontalLayoutGroup>();
            layout.spacing = props.spacing;
            // Uses the text alignment names; unknown values give MiddleCenter.
            layout.childAlignment = ParseTextAnchor(props.childAlignment);
            layout.childControlWidth = props.childControlWidth;
            layout.childControlHeight = props.childControlHeight;
            layout.childForceExpandWidth = props.childForceExpandWidth;
            layout.childForceExpandHeight = props.childForceExpandHeight;
            _stats.componentsCreated++;
        }

        /// <summary>
        /// 添加VerticalLayoutGroup组件
        /// </summary>
        private void AddVerticalLayoutGroup(GameObject go, UnityComponentProps props)
        {
            var layout = go.AddComponent<VerticalLayoutGroup>();
            layout.spacing = props.spacing;
            // Same alignment parsing and settings as the horizontal group.
            layout.childAlignment = ParseTextAnchor(props.childAlignment);
            layout.childControlWidth = props.childControlWidth;
            layout.childControlHeight = props.childControlHeight;
            layout.childForceExpandWidth = props.childForceExpandWidth;
            layout.childForceExpandHeight = props.childForceExpandHeight;
            _stats.componentsCreated++;
        }

        /// <summary>
        /// 添加ContentSizeFitter组件
        /// </summary>
        private void AddContentSizeFitter(GameObject go, UnityComponentProps props)
        {
            var fitter = go.AddComponent<ContentSizeFitter>();
            // Each axis is parsed on its own; unknown names leave that axis Unconstrained.
            fitter.horizontalFit = ParseFitMode(props.horizontalFit);
            fitter.verticalFit = ParseFitMode(props.verticalFit);
            _stats.componentsCreated++;
        }

        /// <summary>
        /// 设置RectTransform
        /// </summary>
        private void SetupRectTransform(RectTransform rect, UnityRectTransform rectData)
        {
            // Without layout data the RectTransform keeps the values Unity gave the new component.
            if (rectData == null) return;
            
            // Stretch模式: 提供stretch数据时铺满父节点并按边距偏移
            if (rectData.stretch != null)
            {
                // Stretch mode anchors to the parent's full rect; the early return after it skips
                // position, size, pivot, rotation and scale.
                rect.anchorMin = Vector2.zero;
                rect.anchorMax = Vector2.one;

                // 边距取非负值
                rect.offsetMin = new Vector2(Mathf.Max(0, rectData.stretch.left), Mathf.Max(0, rectData.stretch.bottom));
                // Margins below zero are clamped to zero. Example: left 10, bottom 0, right 20,
                // top 5 gives offsetMin (10, 0) and offsetMax (-20, -5), i.e. 10 px in from the
                // left and 20 px in from the right.
                rect.offsetMax = new Vector2(-Mathf.Max(0, rectData.stretch.right), -Mathf.Max(0, rectData.stretch.top));
                return;
            }
            
            // 设置位置和大小（非拉伸模式）
            rect.anchoredPosition = new Vector2(rectData.x, rectData.y);
            
            // 处理大小
            if (rectData.width > 0 && rectData.height > 0)
            {
                // Only positive sizes are applied; a zero or negative width or height keeps the
                // current sizeDelta on that axis.
                rect.sizeDelta = new Vector2(rectData.width, rectData.height);
            }
            else if (rectData.width > 0)
            {
                rect.sizeDelta = new Vector2(rectData.width, rect.sizeDelta.y);
            }
            else if (rectData.height > 0)
            {
                rect.sizeDelta = new Vector2(rect.sizeDelta.x, rectData.height);
            }
            
            // 设置锚点
            Vector2 anchorMin = new Vector2(0.5f, 0.5f);
            // Arrays shorter than two values are ignored and the center anchor is used; values are
            // clamped to 0–1.
            if (rectData.anchorMin != null && rectData.anchorMin.Length >= 2)
            {
                anchorMin = new Vector2(
                    Mathf.Clamp01(rectData.anchorMin[0]),
                    Mathf.Clamp01(rectData.anchorMin[1])
                );
            }
            rect.anchorMin = anchorMin;
            
            Vector2 anchorMax = new Vector2(0.5f, 0.5f);
            if (rectData.anchorMax != null && rectData.anchorMax.Length >= 2)
            {
                anchorMax = new Vector2(
                    Mathf.Clamp01(rectData.anchorMax[0]),
                    Mathf.Clamp01(rectData.anchorMax[1])
                );
            }
            rect.anchorMax = anchorMax;
            
            // 设置pivot
            if (rectData.pivot != null && rectData.pivot.Length >= 2)
            {
                // Pivot values are clamped to 0–1; without a valid array the pivot is reset to the
                // center rather than left as it was.
                rect.pivot = new Vector2(
                    Mathf.Clamp01(rectData.pivot[0]),
                    Mathf.Clamp01(rectData.pivot[1])
                );
            }
            else
            {
                rect.pivot = new Vector2(0.5f, 0.5f);
            }
            
            // 偏移（仅非拉伸模式生效）
            if (rectData.left != 0 || rectData.right != 0 || rectData.top != 0 || rectData.bottom != 0)
            {
                // With point anchors the edge offsets act as a position: left wins over right and
                // bottom over top, and right/top are negated. Example: x 50 with right 30 and left
                // 0 gives anchoredPosition.x -30.
                if (anchorMin == anchorMax)
                {
                    Vector2 pos = rect.anchoredPosition;
                    if (rectData.left != 0) pos.x = rectData.left;
                    else if (rectData.right != 0) pos.x = -rectData.right;
                    if (rectData.bottom != 0) pos.y = rectData.bottom;
                    else if (rectData.top != 0) pos.y = -rectData.top;
                    rect.anchoredPosition = pos;
                }
                else
                {
                    // With split anchors all four offsets are written, which also replaces the
                    // sizeDelta and position set above; an edge left at zero becomes flush with
                    // its anchor.
                    rect.offsetMin = new Vector2(rectData.left, rectData.bottom);
                    rect.offsetMax = new Vector2(-rectData.right, -rectData.top);
                }
            }
            
            // 设置旋转
            if (rectData.rotation != 0)
            {
                // Rotation is applied around Z only; zero leaves the current rotation.
                rect.transform.localRotation = Quaternion.Euler(0, 0, rectData.rotation);
            }
            
            // 设置缩放
            if (rectData.scale != null)
            {
                // A zero component becomes 1, so an axis missing from the data does not collapse
                // the object.
                rect.transform.localScale = new Vector3(
                    rectData.scale.x != 0 ? rectData.scale.x : 1,
                    rectData.scale.y != 0 ? rectData.scale.y : 1,
                    rectData.scale.z != 0 ? rectData.scale.z : 1
                );
            }
        }

        /// <summary>
        /// 加载Sprite资源
        /// </summary>
        private Sprite LoadSprite(string spriteName)
        {
            // Lookup order: mapping by full name, mapping by file name without extension, then the
            // fixed folders, each with the full and the base name, trying each extension and then
            // the name as written. The first sprite that loads wins. Example: "icons/btn.png" also
            // tries the mapping key "btn".
            if (string.IsNullOrEmpty(spriteName))
                return null;

            // A mapped path that does not load as a Sprite is not final; the lookup falls through
            // to the next candidates.
            if (_textureMappings.TryGetValue(spriteName, out string texturePath))
            {
                Sprite sprite = AssetDatabase.LoadAssetAtPath<Sprite>(texturePath);
                if (sprite != null)
                    return sprite;
            }

            string baseName = Path.GetFileNameWithoutExtension(spriteName);
            // Skipped when the name has no extension, because the base name would repeat the
            // lookup just done.
            if (!string.IsNullOrEmpty(baseName) && baseName != spriteName)
            {
                if (_textureMappings.TryGetValue(baseName, out texturePath))
                {
                    Sprite sprite = AssetDatabase.LoadAssetAtPath<Sprite>(texturePath);
                    if (sprite != null)
                        return sprite;
                }
            }

            // When spriteName has no extension the base-name entries repeat the full-name ones;
            // the extra lookups only cost time.
            string[] directPaths = new[]
            {
                Config.OUTPUT_FOLDER + "/Textures/" + spriteName,
                Config.OUTPUT_FOLDER + "/Textures/" + baseName,
                "Assets/Textures/" + spriteName,
                "Assets/Textures/" + baseName,
                "Assets/Resources/" + spriteName,
                "Assets/Resources/" + baseName,
                "Assets/Sprites/" + spriteName,
                "Assets/Sprites/" + baseName
            };

            // The empty extension comes last, so a name that already has one is tried as written.
            // Example: "btn.png" tries "…/Textures/btn.png.png" and the other extensions first,
            // then "…/Textures/btn.png".
            string[] extensions = new[] { ".png", ".jpg", ".jpeg", ".gif", ".webp", "" };
            foreach (var path in directPaths)
            {
                foreach (var ext in extensions)
                {
                    Sprite sprite = AssetDatabase.LoadAssetAtPath<Sprite>(path + ext);
                    if (sprite != null)
                        return sprite;
                }
            }

            // Null means no candidate loaded; callers log and count a warning or leave the sprite
            // unset.
            return null;
        }

        /// <summary>
        /// 加载默认字体
        /// </summary>
        private Font LoadDefaultFont()
        {
            // 尝试加载项目中的Arial字体
            Font font = AssetDatabase.LoadAssetAtPath<Font>("Assets/Arial.ttf");
            
            // Fallback order: Assets/Arial.ttf, then the first font in the project's asset search
            // results, then Unity's built-in LegacyRuntime.ttf.
            if (font == null)
            {
                // 查找项目中的任意字体
                string[] fontGUIDs = AssetDatabase.FindAssets("t:Font");
                if (fontGUIDs.Length > 0)
                {
                    // Takes whatever font the search returns first, so the chosen font depends on
                    // the project's assets.
                    string path = AssetDatabase.GUIDToAssetPath(fontGUIDs[0]);
                    font = AssetDatabase.LoadAssetAtPath<Font>(path);
                }
            }
            
            if (font == null)
            {
                // 使用Unity内置字体资源
                font = Resources.GetBuiltinResource<Font>("LegacyRuntime.ttf");
            }
            
            return font;
        }

        // ==================== 颜色和枚举解析 ====================

        /// <summary>
        /// 解析颜色
        /// </summary>
        private Color ParseColor(string hexColor)
        {
            // Null, empty and unparseable strings all give opaque white; ColorUtility accepts
            // forms such as "#RRGGBB", "#RRGGBBAA" and color names.
            if (string.IsNullOrEmpty(hexColor)) return Color.white;
            if (ColorUtility.TryParseHtmlString(hexColor, out Color color))
                return color;
            return Color.white;
        }

        /// <summary>
        /// 从组件属性解析颜色
        /// </summary>
        private Color ParseColor(UnityComponentProps props)
        {
            // Four or more values are read as RGBA floats in the 0–1 range; extra values are
            // ignored and nothing is clamped, while fewer than four fall back to the color string.
            if (props.colorArray != null && props.colorArray.Length >= 4)
            {
                return new Color(props.colorArray[0], props.colorArray[1], props.colorArray[2], props.colorArray[3]);
            }
            return ParseColor(props.color);
        }

        /// <summary>
        /// 解析文本对齐方式
        /// </summary>
        private TextAnchor ParseTextAlignment(string alignment)
        {
            // Names match exactly and case-sensitively; null or unknown names give MiddleCenter.
            switch (alignment)
            {
                case "UpperLeft": return TextAnchor.UpperLeft;
                case "UpperCenter": return TextAnchor.UpperCenter;
                case "UpperRight": return TextAnchor.UpperRight;
                case "MiddleLeft": return TextAnchor.MiddleLeft;
                case "MiddleCenter": return TextAnchor.MiddleCenter;
                case "MiddleRight": return TextAnchor.MiddleRight;
                case "LowerLeft": return TextAnchor.LowerLeft;
                case "LowerCenter": return TextAnchor.LowerCenter;
                case "LowerRight": return TextAnchor.LowerRight;
                default: return TextAnchor.MiddleCenter;
            }
        }

        /// <summary>
        /// 解析TextAnchor (用于布局组件)
        /// </summary>
        private TextAnchor ParseTextAnchor(string alignment)
        {
            // Layout groups use the same names and the same MiddleCenter default as text
            // alignment.
            return ParseTextAlignment(alignment);
        }

        /// <summary>
        /// 解析字体样式
        /// </summary>
        private FontStyle ParseFontStyle(string fontStyle)
        {
            // Null or unknown names give Normal.
            switch (fontStyle)
            {
                case "Bold": return FontStyle.Bold;
                case "Italic": return FontStyle.Italic;
                case "BoldAndItalic": return FontStyle.BoldAndItalic;
                default: return FontStyle.Normal;
            }
        }

        /// <summary>
        /// 解析Slider方向
        /// </summary>
        private Slider.Direction ParseSliderDirection(string direction)
        {
            // Null or unknown names give LeftToRight.
            switch (direction)
            {
                case "RightToLeft": return Slider.Direction.RightToLeft;
                case "BottomToTop": return Slider.Direction.BottomToTop;
                case "TopToBottom": return Slider.Direction.TopToBottom;
                default: return Slider.Direction.LeftToRight;
            }
        }

        /// <summary>
        /// 解析Canvas渲染模式
        /// </summary>
        private RenderMode ParseRenderMode(string renderMode)
        {
            // Null or unknown names give ScreenSpaceOverlay.
            switch (renderMode)
            {
                case "ScreenSpaceCamera": return RenderMode.ScreenSpaceCamera;
                case "WorldSpace": return RenderMode.WorldSpace;
                default: return RenderMode.ScreenSpaceOverlay;
            }
        }

        /// <summary>
        /// 解析CanvasScaler缩放模式
        /// </summary>
        private CanvasScaler.ScaleMode ParseScaleMode(string scaleMode)
        {
            // Null or unknown names give ScaleWithScreenSize.
            switch (scaleMode)
            {
                case "ConstantPixelSize": return CanvasScaler.ScaleMode.ConstantPixelSize;
                case "ConstantPhysicalSize": return CanvasScaler.ScaleMode.ConstantPhysicalSize;
                default: return CanvasScaler.ScaleMode.ScaleWithScreenSize;
            }
        }

        /// <summary>
        /// 解析ScrollRect移动类型
        /// </summary>
        private ScrollRect.MovementType ParseMovementType(string movementType)
        {
            // Null or unknown names give Elastic.
            switch (movementType)
            {
                case "Unrestricted": return ScrollRect.MovementType.Unrestricted;
                case "Clamped": return ScrollRect.MovementType.Clamped;
                default: return ScrollRect.MovementType.Elastic;
            }
        }

        /// <summary>
        /// 解析Image类型
        /// </summary>
        private Image.Type ParseImageType(string imageType)
        {
            // Null or unknown names give Simple.
            switch (imageType)
            {
                case "Simple": return Image.Type.Simple;
                case "Sliced": return Image.Type.Sliced;
                case "Tiled": return Image.Type.Tiled;
                case "Filled": return Image.Type.Filled;
                default: return Image.Type.Simple;
            }
        }

        /// <summary>
        /// 解析FillMethod
        /// </summary>
        private Image.FillMethod ParseFillMethod(string fillMethod)
        {
            // Null or unknown names give Horizontal.
            switch (fillMethod)
            {
                case "Horizontal": return Image.FillMethod.Horizontal;
                case "Vertical": return Image.FillMethod.Vertical;
                case "Radial90": return Image.FillMethod.Radial90;
                case "Radial180": return Image.FillMethod.Radial180;
                case "Radial360": return Image.FillMethod.Radial360;
                default: return Image.FillMethod.Horizontal;
            }
        }

        /// <summary>
        /// 解析FillOrigin
        /// </summary>
        private int ParseFillOrigin(string fillMethod, string fillOrigin)
        {
            // The returned integer is assigned straight to Image.fillOrigin, whose meaning depends
            // on the fill method; unknown origin names give 0 in every branch.
            if (fillMethod == "Horizontal")
            {
                switch (fillOrigin)
                {
                    case "Left": return 0;
                    case "Right": return 1;
                    default: return 0;
                }
            }
            else if (fillMethod == "Vertical")
            {
                switch (fillOrigin)
                {
                    case "Bottom": return 0;
                    case "Top": return 1;
                    default: return 0;
                }
            }
            else
            {
                // Every method other than Horizontal and Vertical, including a null or empty
                // method, uses this one table.
                switch (fillOrigin)
                {
                    case "Bottom": return 0;
                    case "Left": return 1;
                    case "Top": return 2;
                    case "Right": return 3;
                    default: return 0;
                }
            }
        }

        /// <summary>
        /// 解析FitMode
        /// </summary>
        private ContentSizeFitter.FitMode ParseFitMode(string fitMode)
        {
            // Null or unknown names give Unconstrained.
            switch (fitMode)
            {
                case "PreferredSize": return ContentSizeFitter.FitMode.PreferredSize;
                case "MinSize": return ContentSizeFitter.FitMode.MinSize;
                default: return ContentSizeFitter.FitMode.Unconstrained;
            }
        }

        // ==================== 颜色回退 ====================

        private Color GetFallbackColor(string nodeName, string nodeType)
        {
            // Keyword colors from the node name win over type colors; the default Color (all
            // channels zero) is the no-match marker, which none of the keyword colors equals.
            Color semanticColor = InferSemanticColor(nodeName);
            if (semanticColor != default)
                return semanticColor;

            // Types missing from TYPE_COLORS use its "Default" entry.
            if (TYPE_COLORS.TryGetValue(nodeType, out var basicColor))
                return basicColor;

            return TYPE_COLORS["Default"];
        }

        private Color InferSemanticColor(string nodeName)
        {
            // An empty name gives the no-match value, so the type color is used.
            if (string.IsNullOrEmpty(nodeName))
                return default;

            // Matching is on substrings of the lowercased name, so e.g. "BookList" matches "ok".
            string lower = nodeName.ToLower();

            // Groups are tested in order, so a name with both "cancel" and "ok" gets the first
            // group's color.
            if (lower.Contains("cancel") || lower.Contains("delete") || lower.Contains("close") || lower.Contains("remove"))
                return new Color(0.91f, 0.30f, 0.24f, 0.6f);
            if (lower.Contains("confirm") || lower.Contains("ok") || lower.Contains("save") || lower.Contains("submit"))
                return new Color(0.15f, 0.68f, 0.38f, 0.6f);
            if (lower.Contains("login") || lower.Contains("start") || lower.Contains("begin") || lower.Contains("next"))
                return new Color(0.29f, 0.56f, 0.85f, 0.6f);

            return default;
        }

        // ==================== Slider/InputField辅助 ====================

        private void CreateSliderBackground(GameObject go, Slider slider)
        {
            // The background fills the slider's full rect and gets a fixed semi-transparent gray.
            var bgGO = new GameObject("Background");
            bgGO.transform.SetParent(go.transform, false);
            var bgRect = bgGO.AddComponent<RectTransform>();
            bgRect.anchorMin = Vector2.zero;
            bgRect.anchorMax = Vector2.one;
            bgRect.sizeDelta = Vector2.zero;
            var bgImage = bgGO.AddComponent<Image>();
            bgImage.color = new Color(0.5f, 0.5f, 0.5f, 0.5f);
        }

        /// <summary>
        /// The fill stretches over the Fill Area and is registered as slider.fillRect, which the
        /// Slider then resizes to show the current value.
        /// </summary>
        private void CreateSliderFillArea(GameObject go, Slider slider)
        {
            var fillAreaGO = new GameObject("Fill Area");
            fillAreaGO.transform.SetParent(go.transform, false);
            var fillAreaRect = fillAreaGO.AddComponent<RectTransform>();
            fillAreaRect.anchorMin = Vector2.zero;
            fillAreaRect.anchorMax = Vector2.one;
            fillAreaRect.sizeDelta = Vector2.zero;

            var fillGO = new GameObject("Fill");
            fillGO.transform.SetParent(fillAreaGO.transform, false);
            var fillRect = fillGO.AddComponent<RectTransform>();
            fillRect.anchorMin = Vector2.zero;
            fillRect.anchorMax = Vector2.one;
            fillRect.sizeDelta = Vector2.zero;
            var fillImage = fillGO.AddComponent<Image>();
            fillImage.color = GetFallbackColor(go.name, "Slider");
            
            slider.fillRect = fillRect;
        }

        /// <summary>
        /// The 20×20 handle sits inside a full-size slide area; registering it as handleRect and
        /// targetGraphic lets the Slider move it and tint it on interaction.
        /// </summary>
        private void CreateSliderHandleArea(GameObject go, Slider slider)
        {
            var handleAreaGO = new GameObject("Handle Slide Area");
            handleAreaGO.transform.SetParent(go.transform, false);
            var handleAreaRect = handleAreaGO.AddComponent<RectTransform>();
            handleAreaRect.anchorMin = Vector2.zero;
            handleAreaRect.anchorMax = Vector2.one;
            handleAreaRect.sizeDelta = Vector2.zero;

            var handleGO = new GameObject("Handle");
            handleGO.transform.SetParent(handleAreaGO.transform, false);
            var handleRect = handleGO.AddComponent<RectTransform>();
            handleRect.sizeDelta = new Vector2(20, 20);
            var handleImage = handleGO.AddComponent<Image>();
            handleImage.color = Color.white;
            
            slider.handleRect = handleRect;
            slider.targetGraphic = handleImage;
        }

        /// <summary>
        /// Adds Text and Placeholder children inset 10 px left/right and 5 px top/bottom with fixed
        /// size 24, then links them; the starting text is assigned only after textComponent is set.
        /// </summary>
        private void CreateInputFieldText(GameObject go, InputField inputField, UnityComponentProps props)
        {
            var textGO = new GameObject("Text");
            textGO.transform.SetParent(go.transform, false);
            var textRect = textGO.AddComponent<RectTransform>();
            textRect.anchorMin = Vector2.zero;
            textRect.anchorMax = Vector2.one;
            textRect.offsetMin = new Vector2(10, 5);
            textRect.offsetMax = new Vector2(-10, -5);
            var text = textGO.AddComponent<Text>();
            text.font = LoadDefaultFont();
            text.fontSize = 24;
            text.color = Color.black;

            var placeholderGO = new GameObject("Placeholder");
            placeholderGO.transform.SetParent(go.transform, false);
            var placeholderRect = placeholderGO.AddComponent<RectTransform>();
            placeholderRect.anchorMin = Vector2.zero;
            placeholderRect.anchorMax = Vector2.one;
            placeholderRect.offsetMin = new Vector2(10, 5);
            placeholderRect.offsetMax = new Vector2(-10, -5);
            var placeholderText = placeholderGO.AddComponent<Text>();
            placeholderText.font = LoadDefaultFont();
            placeholderText.fontSize = 24;
            placeholderText.color = new Color(0.5f, 0.5f, 0.5f, 0.5f);
            placeholderText.text = props.placeholder ?? "";

            inputField.textComponent = text;
            inputField.placeholder = placeholderText;
            inputField.text = props.text ?? "";
        }

        /// <summary>
        /// 设置ScrollRect组件的Viewport和Content子节点引用
        /// </summary>
        private void SetupScrollRectReferences(GameObject go)
        {
            // Runs for every node and returns at once when the node has no ScrollRect.
            var scrollRect = go.GetComponent<ScrollRect>();
            if (scrollRect == null) return;
            
            // 查找Viewport子节点
            var viewportChild = go.transform.Find("Viewport");
            // Find with a plain name checks direct children only, so the Viewport must be an
            // immediate child of the ScrollRect node.
            if (viewportChild == null)
            {
                Debug.LogWarning($"[UnityPrefabBuilder] ScrollRect节点 '{go.name}' 缺少Viewport子节点");
                return;
            }
            
            var viewportGameObject = viewportChild.gameObject;
            var viewportRect = viewportGameObject.GetComponent<RectTransform>();
            
            // 确保Viewport有Mask组件
            var viewportMask = viewportGameObject.GetComponent<Mask>();
            // Mask and Image are added before Content is looked up, so the Viewport gets them even
            // when the Content check below fails.
            if (viewportMask == null)
            {
                viewportMask = viewportGameObject.AddComponent<Mask>();
                Log($"[SetupScrollRectReferences] 为Viewport添加Mask组件");
            }
            
            // 确保Viewport有Image组件(Mask需要Graphic)
            var viewportImage = viewportGameObject.GetComponent<Image>();
            if (viewportImage == null)
            {
                viewportImage = viewportGameObject.AddComponent<Image>();
                // The added Image is fully transparent, so it draws nothing over the scrolled
                // content.
                viewportImage.color = Color.clear; // 透明,不遮挡内容
                Log($"[SetupScrollRectReferences] 为Viewport添加Image组件（透明背景）");
            }
            
            // 查找Content子节点
            var contentChild = viewportGameObject.transform.Find("Content");
            // Content must be a direct child of the Viewport; when it is missing neither viewport
            // nor content is assigned.
            if (contentChild == null)
            {
                Debug.LogWarning($"[UnityPrefabBuilder] ScrollRect节点 '{go.name}' 的Viewport缺少Content子节点");
                return;
            }
            
            var contentRect = contentChild.GetComponent<RectTransform>();
            
            // 设置ScrollRect引用
            scrollRect.viewport = viewportRect;
            scrollRect.content = contentRect;
            
            Log($"[SetupScrollRectReferences] 设置ScrollRect引用: viewport={viewportGameObject.name}, content={contentChild.name}");
        }

        /// <summary>
        /// 设置Toggle组件的Background和Checkmark子节点引用
        /// </summary>
        private void SetupToggleReferences(GameObject go)
        {
            // Runs for every node and returns at once when the node has no Toggle.
            var toggle = go.GetComponent<Toggle>();
            if (toggle == null) return;
            
            // 查找Background子节点
            var backgroundChild = go.transform.Find("Background");
            // Two paths: with no direct Background child one is created and the Checkmark is moved
            // or created under it; otherwise the existing objects get any missing Image.
            if (backgroundChild == null)
            {
                Debug.LogWarning($"[UnityPrefabBuilder] Toggle节点 '{go.name}' 缺少Background子节点，创建默认Background");
                
                // 创建默认Background节点
                var bgGameObject = new GameObject("Background");
                // The created Background becomes the last child, so it draws over the node's
                // earlier children.
                bgGameObject.transform.SetParent(go.transform, false);
                var bgRect = bgGameObject.AddComponent<RectTransform>();
                bgRect.anchorMin = Vector2.zero;
                bgRect.anchorMax = Vector2.one;
                bgRect.sizeDelta = Vector2.zero;
                var bgImage = bgGameObject.AddComponent<Image>();
                bgImage.color = new Color(0.5f, 0.5f, 0.5f, 0.5f);
                
                toggle.targetGraphic = bgImage;
                
                // 查找Checkmark并移动到Background下
                var checkmarkChild = go.transform.Find("Checkmark");
                if (checkmarkChild != null)
                {
                    // A Checkmark that is a direct child is moved under the new Background,
                    // keeping its local values.
                    checkmarkChild.SetParent(bgGameObject.transform, false);
                    var movedCheckmarkGraphic = checkmarkChild.GetComponent<Image>();
                    // A moved Checkmark without an Image leaves toggle.graphic unset.
                    if (movedCheckmarkGraphic != null)
                    {
                        toggle.graphic = movedCheckmarkGraphic;
                        Log($"[SetupToggleReferences] 将Checkmark移动到Background下并设置引用");
                    }
                }
                else
                {
                    // 创建默认Checkmark
                    var cmGameObject = new GameObject("Checkmark");
                    cmGameObject.transform.SetParent(bgGameObject.transform, false);
                    var cmRect = cmGameObject.AddComponent<RectTransform>();
                    cmRect.anchorMin = Vector2.zero;
                    cmRect.anchorMax = Vector2.one;
                    cmRect.sizeDelta = Vector2.zero;
                    var cmImage = cmGameObject.AddComponent<Image>();
                    cmImage.color = new Color(0.2f, 0.6f, 1f, 1f);
                    toggle.graphic = cmImage;
                    Log($"[SetupToggleReferences] 创建默认Checkmark");
                }
                // The path for an existing Background below is skipped once a Background has been
                // created.
                return;
            }
            
            // Background存在,直接使用其Image组件
            var backgroundGraphic = backgroundChild.GetComponent<Image>();
            // An existing Background without an Image gets the same gray as a created one.
            if (backgroundGraphic == null)
            {
                backgroundGraphic = backgroundChild.gameObject.AddComponent<Image>();
                backgroundGraphic.color = new Color(0.5f, 0.5f, 0.5f, 0.5f);
                Log($"[SetupToggleReferences] 为Background添加Image组件");
            }
            
            toggle.targetGraphic = backgroundGraphic;
            
            // 查找Background下的Checkmark子节点
            var checkmarkTransform = backgroundChild.Find("Checkmark");
            // The Checkmark is searched only under the Background, not directly under the toggle
            // node.
            if (checkmarkTransform == null)
            {
                Debug.LogWarning($"[UnityPrefabBuilder] Toggle节点 '{go.name}' 的Background缺少Checkmark子节点");
                // 创建默认Checkmark
                var cmGO = new GameObject("Checkmark");
                cmGO.transform.SetParent(backgroundChild, false);
                var cmRect = cmGO.AddComponent<RectTransform>();
                cmRect.anchorMin = Vector2.zero;
                cmRect.anchorMax = Vector2.one;
                cmRect.sizeDelta = Vector2.zero;
                var cmImage = cmGO.AddComponent<Image>();
                cmImage.color = new Color(0.2f, 0.6f, 1f, 1f);
                toggle.graphic = cmImage;
                Log($"[SetupToggleReferences] 创建默认Checkmark");
                return;
            }
            
            var checkmarkGraphic = checkmarkTransform.GetComponent<Image>();
            // An existing Checkmark without an Image gets one in the default checkmark color.
            if (checkmarkGraphic == null)
            {
                checkmarkGraphic = checkmarkTransform.gameObject.AddComponent<Image>();
                checkmarkGraphic.color = new Color(0.2f, 0.6f, 1f, 1f);
                Log($"[SetupToggleReferences] 为Checkmark添加Image组件");
            }
            
            toggle.graphic = checkmarkGraphic;
            
            Log($"[SetupToggleReferences] 设置Toggle引用: targetGraphic={backgroundChild.name}, graphic={checkmarkTransform.name}");
        }

        /// <summary>
        /// 确保目录存在
        /// </summary>
        private void EnsureDirectoryExists(string path)
        {
            // Relative paths resolve against the process working directory, e.g.
            // "Assets/UI/Panel.prefab" creates "Assets/UI" there.
            string dir = Path.GetDirectoryName(path);
            if (!Directory.Exists(dir))
            {
                Directory.CreateDirectory(dir);
            }
        }

        /// <summary>
        /// 保存为Prefab
        /// </summary>
        private string SavePrefab(GameObject go, string outputPath)
        {
            // 确保路径以.prefab结尾
            if (!outputPath.EndsWith(".prefab"))
                outputPath += ".prefab";
            
            // 保存Prefab
            var prefab = PrefabUtility.SaveAsPrefabAsset(go, outputPath);
            
            // A null result from SaveAsPrefabAsset is treated as failure; the scene object then
            // stays alive and BuildFromUnityPrefab destroys it in its catch block.
            if (prefab != null)
            {
                // After a successful save only the asset remains; callers must not use the passed
                // GameObject afterwards.
                UnityEngine.Object.DestroyImmediate(go);
                // Refreshes the asset database so the saved prefab shows up in the project.
                AssetDatabase.Refresh();
                // Returns the path with ".prefab" added when it was missing, e.g.
                // "Assets/UI/Panel" becomes "Assets/UI/Panel.prefab".
                return outputPath;
            }
            
            return null;
        }

        /// <summary>
        /// 构建日志
        /// </summary>
        private void Log(string message)
        {
            // 静默
        }

        // ==================== 变量和常量 ====================

        private static readonly Dictionary<string, Color> TYPE_COLORS = new Dictionary<string, Color>
        {
            { "Image", new Color(0.5f, 0.5f, 0.5f, 0.4f) },
            { "Text", new Color(0.2f, 0.2f, 0.2f, 0.8f) },
            { "Button", new Color(0.29f, 0.56f, 0.85f, 0.6f) },
            { "Toggle", new Color(0.15f, 0.68f, 0.38f, 0.6f) },
            { "Slider", new Color(0.95f, 0.61f, 0.07f, 0.6f) },
            { "InputField", new Color(0.93f, 0.94f, 0.95f, 0.7f) },
            { "Default", new Color(0.5f, 0.5f, 0.5f, 0.4f) }
        };
    }
}
