using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEditor;
using UnityEngine;

namespace AlraVan
{
    /// <summary>
    /// 生成器窗口：创建设备指纹、授权服务与 AI 服务，
    /// 串起切图扫描、AI 分析与预制体构建
    /// </summary>
    public class GeneratorWindow : EditorWindow
    {
        private AuthService _authService;
        private AIService _aiService;
        private ServerStatusResult _serverStatus;
        private AuthResult _auth;

        private string _email = "";
        private string _password = "";
        private string _verificationCode = "";
        private string _imagePath = "";
        private string _dedicatedFolder = "";
        private string _commonFolder = "";
        private AnalysisMode _mode = AnalysisMode.Universal;

        // 最近一次结果或错误
        private string _message;
        private MessageType _messageType = MessageType.Info;

        /// <summary>
        /// 打开窗口
        /// </summary>
        [MenuItem("Tools/AlraVan/UI 生成器")]
        public static void Open()
        {
            GetWindow<GeneratorWindow>("AlraVan UI 生成器");
        }

        /// <summary>
        /// The services are built in dependency order: AIService takes the AuthService, which must
        /// already hold the device data and the stored token and user name.
        /// </summary>
        private void OnEnable()
        {
            var deviceResult = DeviceFingerprint.Generate();
            var deviceInfo = DeviceFingerprint.GetInfo();

            _authService = new AuthService(Config.SERVER_URL);
            _authService.PreInitialize(deviceResult, deviceInfo,
                EditorPrefs.GetString(AuthService.KEY_TOKEN, ""), EditorPrefs.GetString(AuthService.KEY_USER_INFO, ""));
            _aiService = new AIService(_authService, Config.SERVER_URL);

            // A refresh is tried only when a token was stored, and an empty result keeps the
            // stored token.
            if (!string.IsNullOrEmpty(_authService.Token))
            {
                var newToken = _authService.TryRefreshTokenSync();
                if (!string.IsNullOrEmpty(newToken))
                    _authService.UpdateToken(newToken);
            }

            // Both calls block OnEnable. The auth lookup comes last so that it uses the token left
            // by the refresh.
            _serverStatus = _authService.CheckServerStatusSync();
            RefreshAuth();
        }

        private void OnGUI()
        {
            EditorGUILayout.LabelField("版本", Config.Version);
            EditorGUILayout.LabelField("服务器", _serverStatus.online ? $"在线 {_serverStatus.version}" : $"离线 {_serverStatus.error}");

            // A non-empty token decides between the account view and the sign-in form.
            if (!string.IsNullOrEmpty(_authService.Token))
            {
                EditorGUILayout.LabelField("用户", _authService.Username);
                EditorGUILayout.LabelField("套餐", _auth.Valid ? $"{_auth.Plan}，点数 {_auth.Credits}/{_auth.MaxCredits}" : _auth.Message);
                if (GUILayout.Button("退出登录"))
                {
                    _authService.LogoutSync();
                    RefreshAuth();
                    ShowMessage(true, "已退出登录");
                }
            }
            else
            {
                EditorGUILayout.LabelField("授权", _auth.Message);
                _email = EditorGUILayout.TextField("邮箱", _email);
                _password = EditorGUILayout.PasswordField("密码", _password);
                _verificationCode = EditorGUILayout.TextField("验证码", _verificationCode);

                if (GUILayout.Button("登录"))
                {
                    var result = _authService.LoginSync(_email, _password);
                    SignIn(result.success, result.token, result.message);
                }
                if (GUILayout.Button("发送注册验证码"))
                {
                    var result = _authService.SendCodeSync(_email, "register");
                    ShowMessage(result.success, result.message);
                }
                if (GUILayout.Button("发送重置验证码"))
                {
                    var result = _authService.SendCodeSync(_email, "reset");
                    ShowMessage(result.success, result.message);
                }
                if (GUILayout.Button("注册"))
                {
                    var result = _authService.RegisterSync(_email, _password, _verificationCode);
                    SignIn(result.success, result.token, result.message);
                }
                if (GUILayout.Button("重置密码"))
                {
                    var result = _authService.ResetPasswordSync(_email, _password, _verificationCode);
                    ShowMessage(result.success, result.message);
                }
            }

            _imagePath = EditorGUILayout.TextField("设计图", _imagePath);
            _dedicatedFolder = EditorGUILayout.TextField("专用切图目录", _dedicatedFolder);
            _commonFolder = EditorGUILayout.TextField("公共切图目录", _commonFolder);
            _mode = (AnalysisMode)EditorGUILayout.EnumPopup("分析模式", _mode);

            if (GUILayout.Button("生成"))
            {
                Generate();
            }

            if (!string.IsNullOrEmpty(_message))
            {
                EditorGUILayout.HelpBox(_message, _messageType);
            }
        }

        /// <summary>
        /// 登录或注册成功后保存 Token 与用户名
        /// </summary>
        private void SignIn(bool success, string token, string message)
        {
            // Nothing is stored unless the call succeeded and returned a token; the server message
            // is shown instead.
            if (!success || string.IsNullOrEmpty(token))
            {
                ShowMessage(false, message);
                return;
            }

            _authService.UpdateToken(token);
            _authService.UpdateUsername(_email);
            // The e-mail is kept under KEY_USER_INFO, which the next OnEnable passes to
            // PreInitialize.
            EditorPrefs.SetString(AuthService.KEY_USER_INFO, _email);
            RefreshAuth();
            ShowMessage(true, $"已登录: {_email}");
        }

        /// <summary>
        /// 扫描切图、AI 分析并构建预制体
        /// </summary>
        private void Generate()
        {
            try
            {
                var dedicated = TextureScanner.ScanDirectory(_dedicatedFolder);
                var common = TextureScanner.ScanDirectory(_commonFolder);

                // 公共切图去重后放入 Common，专用切图拷贝到 Textures 下
                var texturesFolder = Config.OUTPUT_FOLDER + "/Textures";
                var processor = new CommonTextureProcessor();
                var mappings = processor.ProcessCommonTextures(_commonFolder, texturesFolder).TextureMappings;
                var copied = new List<string>();
                foreach (var texture in dedicated)
                {
                    // Asset paths use forward slashes, so a relative path ui\btn.png becomes
                    // OUTPUT_FOLDER/Textures/ui/btn.png.
                    var assetPath = texturesFolder + "/" + texture.relativePath.Replace("\\", "/");
                    // The relative path may hold subfolders, and File.Copy does not create them.
                    // An existing file is overwritten.
                    Directory.CreateDirectory(Path.GetDirectoryName(assetPath));
                    File.Copy(texture.fullPath, assetPath, true);
                    // Keys are file names without extension. A dedicated texture replaces a common
                    // one of the same name, and when two dedicated files share a name, only the
                    // last one copied keeps its path.
                    mappings[Path.GetFileNameWithoutExtension(texture.fileName)] = assetPath;
                    copied.Add(assetPath);
                }
                // Refresh comes first so that the copied files are known as assets before their
                // import settings are set.
                AssetDatabase.Refresh();
                processor.SetSpritesImportSettings(copied, null);

                var name = Path.GetFileNameWithoutExtension(_imagePath);
                var options = new BuildOptions
                {
                    OutputPath = $"{Config.OUTPUT_FOLDER}/Prefabs/{name}.prefab",
                    TextureMappings = mappings,
                    Name = name
                };

                BuildResult build;
                int credits;
                // Only UnityNative takes the Unity prefab path, and every other mode goes through
                // UUI.
                if (_mode == AnalysisMode.UnityNative)
                {
                    var data = _aiService.AnalyzeUnitySync(_imagePath, dedicated, common);
                    build = new UnityPrefabBuilder().BuildFromUnityPrefab(data.prefab, options);
                    credits = data.credits;
                }
                else
                {
                    var analysis = _aiService.AnalyzeSync(_imagePath, dedicated, common);
                    build = new PrefabBuilder().BuildFromUUI(analysis.UIStructure, options);
                    credits = analysis.credits;
                }

                if (build.success)
                    ShowMessage(true, $"已生成预制体: {build.prefabPath}，创建节点 {build.stats.nodesCreated} 个，剩余点数 {credits}");
                else
                    ShowMessage(false, "构建失败: " + string.Join("; ", build.stats.errors.Select(e => e.message)));
            }
            catch (AppException ex)
            {
                // AppException is caught first so that its error code reaches the message. Any
                // other exception shows only its text.
                ShowMessage(false, $"{ex.ErrorCode}: {ex.Message}");
            }
            catch (Exception ex)
            {
                ShowMessage(false, ex.Message);
            }

            // This runs after success and failure alike, so the shown credits are read again after
            // every attempt.
            _authService.ClearAuthCache();
            RefreshAuth();
        }

        private void RefreshAuth()
        {
            _auth = _authService.GetAuthSync(_authService.Token);
        }

        private void ShowMessage(bool success, string message)
        {
            _message = message;
            // The message stays on screen through later OnGUI passes until the next ShowMessage.
            _messageType = success ? MessageType.Info : MessageType.Error;
        }
    }
}
