namespace AlraVan
{
    /// <summary>
    /// The adapter switches on type strings and not on this enum, so adding a member here changes
    /// no conversion behaviour.
    /// </summary>
    public enum UINodeType
    {
        Sprite,
        Label,
        Button,
        EditBox,
        Toggle,
        Slider,
        ProgressBar,
        ScrollView,
        PageView,
        Layout,
        Container
    }

    public enum GroupStrategy
    {
        /// <summary>
        /// With no explicit values, members number from 0, so inserting a member before another
        /// changes the stored value of every later one.
        /// </summary>
        Auto,
        Conservative,
        Aggressive
    }

    /// <summary>
    /// AI 识别使用的模型类型
    /// </summary>
    public enum AIModel
    {
        /// <summary>
        /// Qwen-VL-Plus - 标准视觉语言模型
        /// </summary>
        QwenVLPlus = 0,
        
        /// <summary>
        /// Qwen-VL-Max - 高性能视觉语言模型
        /// </summary>
        QwenVLMax = 1
    }

    /// <summary>
    /// 分析模式
    /// </summary>
    public enum AnalysisMode
    {
        /// <summary>
        /// 通用 UI 分析（不限于 Unity）
        /// </summary>
        Universal = 0,
        
        /// <summary>
        /// Unity 原生 UGUI 格式
        /// </summary>
        UnityNative = 1
    }

    /// <summary>
    /// 错误码定义
    /// </summary>
    public static class ErrorCodes
    {
        /// <summary>
        /// 试用次数用完
        /// </summary>
        public const string TRIAL_EXHAUSTED = "TRIAL_EXHAUSTED";

        /// <summary>
        /// 点数不足
        /// </summary>
        public const string INSUFFICIENT_CREDITS = "INSUFFICIENT_CREDITS";

        /// <summary>
        /// 服务器离线
        /// </summary>
        public const string SERVER_OFFLINE = "SERVER_OFFLINE";

        /// <summary>
        /// 网络错误
        /// </summary>
        public const string NETWORK_ERROR = "NETWORK_ERROR";

        /// <summary>
        /// 请求超时
        /// </summary>
        public const string TIMEOUT = "TIMEOUT";

        /// <summary>
        /// 无效的图像格式
        /// </summary>
        public const string INVALID_IMAGE = "INVALID_IMAGE";

        /// <summary>
        /// 无效的响应格式
        /// </summary>
        public const string INVALID_RESPONSE = "INVALID_RESPONSE";

        /// <summary>
        /// 认证失败
        /// </summary>
        public const string UNAUTHORIZED = "UNAUTHORIZED";

        /// <summary>
        /// 硬件ID不匹配（机器换绑）
        /// </summary>
        public const string HARDWARE_MISMATCH = "HARDWARE_MISMATCH";

        /// <summary>
        /// 请求频率过高
        /// </summary>
        public const string RATE_LIMITED = "RATE_LIMITED";
    }

    /// <summary>
    /// 认证类型
    /// </summary>
    public enum AuthType
    {
        /// <summary>
        /// 试用用户
        /// </summary>
        Trial = 0,

        /// <summary>
        /// 免费用户
        /// </summary>
        Free = 1,

        /// <summary>
        /// 入门版用户
        /// </summary>
        Starter = 2,

        /// <summary>
        /// 专业版用户
        /// </summary>
        Professional = 3,

        /// <summary>
        /// 企业版用户
        /// </summary>
        Enterprise = 4
    }

    /// <summary>
    /// 用户状态
    /// </summary>
    public enum UserState
    {
        /// <summary>
        /// 试用中
        /// </summary>
        Trial = 0,

        /// <summary>
        /// 试用用尽（需要登录）
        /// </summary>
        TrialExhausted = 1,

        /// <summary>
        /// 已登录
        /// </summary>
        LoggedIn = 2
    }
}
