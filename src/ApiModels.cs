/*
 * Declares the data shapes exchanged with the server and used when building UI, as plain classes
 * whose public fields JsonUtility reads and writes by name. APIClient serializes request classes
 * into POST bodies, response classes are filled from the returned text, and
 * CreateErrorFromResponse parses ErrorResponse from failed replies. Field initializers matter:
 * JsonUtility.FromJson constructs the object first, so any key missing from the JSON keeps its
 * initialized value. AppException carries the error code and status code thrown for failed
 * requests. BuildStats collects timestamped errors and warnings.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace AlraVan
{
    /// <summary>
    /// API 模型定义
    /// </summary>

    [Serializable]
    public class ChallengeResponse
    {
        public bool success;
        public string challenge;
        public int expiresIn;
        public string message;
    }

    /// <summary>
    /// Missing bools stay false and ints 0, so a reply without "allowed" reads as not allowed with
    /// remaining 0.
    /// </summary>
    [Serializable]
    public class TrialCheckResult
    {
        public bool allowed;
        public int remaining;
        public bool needsLogin;
        public bool isNew;
        public bool hardwareMismatch;
        public string message;
    }

    [Serializable]
    public class RefreshTokenResult
    {
        public bool success;
        public string token;
        public string message;
    }

    /// <summary>
    /// CreateErrorFromResponse reads only error and message from this; a missing or empty error
    /// leaves the code to the HTTP status mapping, and success and needsLogin are not consulted
    /// there.
    /// </summary>
    [Serializable]
    public class ErrorResponse
    {
        public bool success;
        public string error;
        public string message;
        public bool needsLogin;
    }

    /// <summary>
    /// API 异常，携带结构化错误码和 HTTP 状态码
    /// </summary>
    public class AppException : Exception
    {
        /// <summary>
        /// 服务器返回的错误码（如 "INSUFFICIENT_CREDITS"）
        /// </summary>
        public string ErrorCode { get; }
        /// <summary>
        /// Settable, unlike ErrorCode, because APIClient assigns it in an object initializer; it
        /// stays 0 when no caller sets it.
        /// </summary>
        public int StatusCode { get; set; }
        /// <summary>
        /// Local time taken in the constructor, which runs before the exception is thrown.
        /// </summary>
        public DateTime Timestamp { get; }

        /// <summary>
        /// Without an explicit code, ErrorCode is "UNKNOWN".
        /// </summary>
        public AppException(string message) : base(message)
        {
            ErrorCode = "UNKNOWN";
            Timestamp = DateTime.Now;
        }

        public AppException(string errorCode, string message) : base(message)
        {
            ErrorCode = errorCode;
            Timestamp = DateTime.Now;
        }

        /// <summary>
        /// The inner exception is kept as InnerException through the base constructor.
        /// </summary>
        public AppException(string errorCode, string message, Exception inner) : base(message, inner)
        {
            ErrorCode = errorCode;
            Timestamp = DateTime.Now;
        }
    }

    /// <summary>
    /// Field names here are capitalized, and JsonUtility matches names case-sensitively, so JSON
    /// for this class needs keys such as "Valid" rather than "valid".
    /// </summary>
    [Serializable]
    public class AuthResult
    {
        /// <summary>
        /// JsonUtility writes and reads enum fields as their integer values.
        /// </summary>
        public AuthType Type;
        public bool Valid;
        public string Message;
        public int RemainingTrials;
        public int Credits;
        public int MaxCredits;
        public string Plan;
        public string ExpiresAt;
        public string Email;
        public bool NeedsLogin;
        public bool HardwareChanged;
    }

    /// <summary>
    /// online defaults to false, so an empty object reads as offline.
    /// </summary>
    [Serializable]
    public class ServerStatusResult
    {
        public bool online;
        public string version;
        public string error;
    }

    [Serializable]
    public class HealthResponse
    {
        public bool success;
        public string status;
        public string version;
        public string timestamp;
    }

    [Serializable]
    public class SubscriptionResponse
    {
        public bool success;
        public string plan;
        public int credits;
        public int planCredits;
        public int addonCredits;
        public int maxCredits;
        public string expiresAt;
        public string resetAt;
        public string message;
    }

    [Serializable]
    public class RefreshTokenResponse
    {
        public bool success;
        public string token;
        public UserInfo user;
        public string message;
    }

    [Serializable]
    public class LoginResult
    {
        public bool success;
        public string token;
        public string message;
        public UserInfo user;
    }

    /// <summary>
    /// Shared by LoginResult, RegisterResult and RefreshTokenResponse, so one user shape fills all
    /// three.
    /// </summary>
    [Serializable]
    public class UserInfo
    {
        public int id;
        public string email;
        public string plan;
        public int credits;
        public int planCredits;
        public int addonCredits;
        public int maxCredits;
        public string expiresAt;
    }

    [Serializable]
    public class ChallengeResult
    {
        public bool success;
        public string challenge;
        public string error;
    }

    [Serializable]
    public class RegisterResult
    {
        public bool success;
        public string message;
        public string token;
        public UserInfo user;
    }

    [Serializable]
    public class SendCodeResult
    {
        public bool success;
        public string message;
        public int cooldownSeconds;
    }

    [Serializable]
    public class ResetPasswordResult
    {
        public bool success;
        public string message;
    }

    /// <summary>
    /// APIClient serializes this whole object into the X-Device-Info header and also sends platform
    /// and hwf as separate headers; login, register, license and analyze requests embed it in their
    /// bodies as a nested object.
    /// </summary>
    [Serializable]
    public class DeviceInfo
    {
        public string deviceId;
        public string platform;
        public string arch;
        public int cpus;
        public string cpuModel;
        public string hwf;
        public string unityVersion;
        public string osVersion;
    }

    [Serializable]
    public class AnalyzeRequest
    {
        public string image;
        public object options;
        public List<TextureInfo> dedicatedTextures;
        public List<TextureInfo> commonTextures;
        public DeviceInfo deviceInfo;
        public ChallengeInfo challenge;
    }

    /// <summary>
    /// Nested in AnalyzeRequest as its challenge field.
    /// </summary>
    [Serializable]
    public class ChallengeInfo
    {
        public string challenge;
        public string response;
    }

    [Serializable]
    public class DeviceIdRequest
    {
        public string deviceId;
    }

    /// <summary>
    /// Adds no fields, so it serializes exactly like DeviceIdRequest.
    /// </summary>
    [Obsolete("请使用 DeviceIdRequest")]
    public class ChallengeRequest : DeviceIdRequest { }

    [Serializable]
    public class TextureInfo
    {
        public string path;
        public int width;
        public int height;
    }

    [Serializable]
    public class AnalyzeResponse
    {
        public bool success;
        public string message;
        public AnalyzeData data;
        public string rawResponse;
    }

    [Serializable]
    public class AnalyzeData
    {
        public UUIStructure uui;
        public UsageInfo usage;
        /// <summary>
        /// A reply that omits credits keeps -1, which sets it apart from a real balance of 0.
        /// </summary>
        public int credits = -1; // 剩余 token 额度
        public int remainingTrials = -1; // 向后兼容，废弃
    }

    [Serializable]
    public class UsageInfo
    {
        /// <summary>
        /// long fields hold values above int's limit of 2,147,483,647.
        /// </summary>
        public long tokens;
        public int credits;
        public long processingTime;
    }

    /// <summary>
    /// Capitalized fields carry the same usage data and -1 defaults as AnalyzeData, plus a node
    /// count and the raw reply text.
    /// </summary>
    [Serializable]
    public class AIAnalyzeResult
    {
        public UUIStructure UIStructure;
        public int NodeCount;
        public string RawResponse;
        public UsageInfo Usage;
        public int credits = -1; // 剩余 token 额度
        public int remainingTrials = -1; // 向后兼容，废弃
    }

    [Serializable]
    public class UUIStructure
    {
        /// <summary>
        /// Kept as "1.0" when the JSON has no version key.
        /// </summary>
        public string version = "1.0";
        public UUIRoot root;
        public List<String> warnings;
    }

    [Serializable]
    public class UUIRoot
    {
        /// <summary>
        /// A root without type or name keys keeps "Canvas" and "Root".
        /// </summary>
        public string type = "Canvas";
        public string name = "Root";
        public UUIProps props;
        public List<UUINode> children;
    }

    /// <summary>
    /// children holds nodes of this same class, forming the tree under UUIRoot.
    /// </summary>
    [Serializable]
    public class UUINode
    {
        public string type;
        public string name;
        public string uuid;
        public UUIProps props;
        public List<UUINode> children;
    }

    [Serializable]
    public class UUIProps
    {
        /// <summary>
        /// One flat property bag serves every node type; a node's JSON fills only the keys it has,
        /// and the rest keep these initializers. For example, a node sent as {"x":10,"y":5} keeps
        /// scaleX and scaleY at 1, opacity at 1 and visible true, instead of collapsing to zero
        /// scale and hidden.
        /// </summary>
        public float x;
        public float y;
        public float width;
        public float height;
        public float scaleX = 1f;
        public float scaleY = 1f;
        public float rotation;
        public float opacity = 1f;
        public bool visible = true;
        public string spriteFrame;
        public int type;
        public int sizeMode;
        public bool trim;
        /// <summary>
        /// Colors are stored as strings, with white as the default.
        /// </summary>
        public string color = "#FFFFFF";
        public bool grayscale = false;
        public int fillMethod;
        public int fillOrigin;
        public float fillAmount;
        public string fillMethodStr;
        public string fillOriginStr;
        public string imageType;
        public string text;
        /// <summary>
        /// Matches the 24 default in LabelProps.
        /// </summary>
        public int fontSize = 24;
        public string align = "center";
        public string verticalAlign = "center";
        public float lineHeight;
        public int overflow;
        public bool enableWrapText;
        /// <summary>
        /// Nested object for a child label, with its own text, size and color defaults.
        /// </summary>
        public LabelProps label;
        public int inputFlag;
        public int inputMode;
        public int returnType;
        public bool isChecked;
        public string checkMarkSprite;
        public float progress;
        public int direction;
        public string barSprite;
        public string handleSprite;
        public string bgSprite;
        public int mode;
        public float totalLength;
        public bool reverse;
        public float spacingX;
        public float spacingY;
        public int resizeMode;
        public float padding;
        public float paddingLeft;
        public float paddingRight;
        public float paddingTop;
        public float paddingBottom;
        public int startAxis;
        public string horizontalAlign = "left";
        public bool verticalDirection;
        public bool horizontalDirection;
        public bool affectedByScale;
        /// <summary>
        /// These defaults apply whenever the keys are absent: transition "SCALE", duration 0.1 and
        /// zoomScale 1.1.
        /// </summary>
        public string transition = "SCALE";
        public bool interactable = true;
        public float duration = 0.1f;
        public float zoomScale = 1.1f;
        public string normalColor = "#FFFFFF";
        public string pressedColor = "#D3D3D3";
        public string hoverColor = "#F0F0F0";
        public string disabledColor = "#808080";
        /// <summary>
        /// Starts as an empty string rather than null.
        /// </summary>
        public string placeholder = "";
        public int maxLength = 20;
        public bool enabled = true;
        public List<string> options;
        public List<string> tabLabels;
        public int activeTabIndex;
        public string tabPosition;
        public bool horizontal = true;
        public bool vertical = true;
        public bool inertia = true;
        public float brake = 0.5f;
        public bool elastic = true;
        public float bounceDuration = 0.5f;
        public int pageCount = 1;
        public float maxWidth;
        public bool handleTouchEvent;
    }

    [Serializable]
    public class LabelProps
    {
        public string text;
        public int fontSize = 24;
        public string color = "#FFFFFF";
    }

    /// <summary>
    /// JsonUtility does not serialize Dictionary fields, so TextureMappings is left out of any
    /// JsonUtility output of this class.
    /// </summary>
    [Serializable]
    public class BuildOptions
    {
        public string OutputPath;
        public Dictionary<string, string> TextureMappings;
        public string Name = "GeneratedUI";
    }

    /// <summary>
    /// rootNode refers to a scene GameObject rather than serialized data.
    /// </summary>
    [Serializable]
    public class BuildResult
    {
        public bool success;
        public GameObject rootNode;
        public string prefabPath;
        public BuildStats stats;
    }

    [Serializable]
    public class BuildStats
    {
        public int nodesCreated;
        public int componentsCreated;
        /// <summary>
        /// Both lists start empty, so AddError and AddWarning can append without a null check.
        /// </summary>
        public List<BuildError> errors = new List<BuildError>();
        public List<BuildWarning> warnings = new List<BuildWarning>();

        /// <summary>
        /// Timestamps use the 24-hour local clock without a date, e.g. 14:05:09, so entries from
        /// different days are not told apart; stackTrace is optional and stays null if omitted.
        /// </summary>
        public void AddError(string phase, string message, string stackTrace = null)
        {
            errors.Add(new BuildError
            {
                phase = phase,
                message = message,
                stackTrace = stackTrace,
                timestamp = DateTime.Now.ToString("HH:mm:ss")
            });
        }

        public void AddWarning(string phase, string message)
        {
            warnings.Add(new BuildWarning
            {
                phase = phase,
                message = message,
                timestamp = DateTime.Now.ToString("HH:mm:ss")
            });
        }
    }

    [Serializable]
    public class BuildError
    {
        public string phase;
        public string message;
        public string stackTrace;
        public string timestamp;
    }

    [Serializable]
    public class BuildWarning
    {
        public string phase;
        public string message;
        public string timestamp;
    }

    [Serializable]
    public class TextureFileInfo
    {
        public string fullPath;
        public string relativePath;
        public string fileName;
        public int width;
        public int height;
        /// <summary>
        /// A new entry counts as selected until this is set false.
        /// </summary>
        public bool selected = true;
    }

    [Serializable]
    public class UpdateInfo
    {
        public string version;
        public string downloadUrl;
        public string signature;
        public string releaseNotes;
        public bool mandatory;
    }

    /// <summary>
    /// error and message sit beside data, so a failed check still parses into this class.
    /// </summary>
    [Serializable]
    public class UpdateCheckResponse
    {
        public bool success;
        public UpdateCheckData data;
        public string error;
        public string message;
    }

    [Serializable]
    public class UpdateCheckData
    {
        public bool hasUpdate;
        public bool forceUpdate;
        public string latestVersion;
        public string currentVersion;
        public string releaseDate;
        public string releaseNotes;
        public string downloadUrl;
        public long packageSize;
        public string packageHash;
        public string signature;
    }

    [Serializable]
    public class APIResponse<T>
    {
        public int code;
        public string message;
        public T data;
        /// <summary>
        /// Derived from code rather than stored: code 0 gives true, code 1 gives false. As a
        /// property, it is neither read from nor written to JSON by JsonUtility.
        /// </summary>
        public bool success => code == 0;
    }

    [Serializable]
    public class LicenseVerifyRequest
    {
        public string deviceId;
        public DeviceInfo deviceInfo;
    }

    [Serializable]
    public class LicenseVerifyResponse
    {
        public bool valid;
        public string licenseType;
        public int remainingTrials;
        public int maxTrials;
    }

    /// <summary>
    /// deviceInfo is serialized inline as a nested object in the request body.
    /// </summary>
    [Serializable]
    public class LoginRequest
    {
        public string email;
        public string password;
        public DeviceInfo deviceInfo;
    }

    [Serializable]
    public class RegisterRequest
    {
        public string email;
        public string password;
        public string verificationCode;
        public DeviceInfo deviceInfo;
    }

    [Serializable]
    public class SendCodeRequest
    {
        public string email;
        public string type;
    }

    [Serializable]
    public class ResetPasswordRequest
    {
        public string email;
        public string newPassword;
        public string verificationCode;
    }

    /// <summary>
    /// Uses arrays where the UUI classes use lists; children repeats this class to form the prefab
    /// tree, and each node carries its rect data and component list.
    /// </summary>
    [Serializable]
    public class UnityPrefabNode
    {
        public string name;
        public UnityRectTransform rectTransform;
        public UnityComponent[] components;
        public UnityPrefabNode[] children;
        public string prefab;
    }

    [Serializable]
    public class UnityComponent
    {
        public string type;
        public UnityComponentProps props;
    }

    /// <summary>
    /// Defaults apply to keys missing from a component's JSON; decelerationRate 0.135 and
    /// scrollSensitivity 1 equal ScrollRect's own defaults, and raycastTarget and interactable
    /// start true.
    /// </summary>
    [Serializable]
    public class UnityComponentProps
    {
        public string sprite;
        public string color;
        public float[] colorArray;
        public string imageType;
        public string fillMethod;
        public string fillOrigin;
        public float fillAmount;
        public string text;
        public int fontSize;
        public string alignment;
        public string fontStyle;
        public bool raycastTarget = true;
        public SpriteStates spriteStates;
        public bool interactable = true;
        public bool isOn;
        public float value;
        public string direction;
        public string placeholder;
        public string renderMode;
        public string uiScaleMode;
        public Vector2Data referenceResolution;
        public string movementType;
        public bool horizontal = true;
        public bool vertical = true;
        public bool inertia = true;
        public float decelerationRate = 0.135f;
        public float scrollSensitivity = 1f;
        public bool showMaskGraphic;
        public float spacing;
        public string childAlignment;
        public bool childControlWidth;
        public bool childControlHeight;
        public bool childForceExpandWidth;
        public bool childForceExpandHeight;
        public string horizontalFit;
        public string verticalFit;
    }

    [Serializable]
    public class SpriteStates
    {
        public string normal;
        public string highlighted;
        public string pressed;
        public string disabled;
    }

    [Serializable]
    public class UnityRectTransform
    {
        public float x;
        public float y;
        public float width;
        public float height;
        public float[] anchorMin;
        public float[] anchorMax;
        public float[] pivot;
        public UnityStretch stretch;
        public float left;
        public float right;
        public float top;
        public float bottom;
        public float rotation;
        public Vector3Data scale;
    }

    [Serializable]
    public class UnityStretch
    {
        public float left;
        public float right;
        public float top;
        public float bottom;
    }

    [Serializable]
    public class Vector2Data
    {
        public float x;
        public float y;
    }

    [Serializable]
    public class Vector3Data
    {
        public float x;
        public float y;
        public float z;
    }

    /// <summary>
    /// Same envelope as AnalyzeResponse, but data holds a UnityPrefabNode tree instead of a
    /// UUIStructure.
    /// </summary>
    [Serializable]
    public class UnityAnalyzeResponse
    {
        public bool success;
        public string message;
        public UnityAnalyzeData data;
    }

    [Serializable]
    public class UnityAnalyzeData
    {
        public UnityPrefabNode prefab;
        public UsageInfo usage;
        /// <summary>
        /// Same -1 sentinel as AnalyzeData: a missing key stays -1, distinct from 0.
        /// </summary>
        public int credits = -1; // 剩余 token 额度
        public int remainingTrials = -1; // 向后兼容，废弃
    }
}
