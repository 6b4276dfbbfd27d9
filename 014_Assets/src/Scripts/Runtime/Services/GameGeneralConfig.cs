/*
 * A scene component, registered as a service, that holds settings edited in the Inspector: runtime
 * mode, model testing, model viewer, WebGL, web requests, scene names, caches and the loading
 * screen. Its methods derive answers from these fields: whether model testing has a usable local
 * folder or remote item, the absolute local testing folder under persistentDataPath, and the
 * effective runtime mode. IsWebGLRuntime and IsCompactRuntime both build on ResolveRuntimeMode.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.Serialization;
using Draviro.Transforms;
using Unity.Collections;
using Unity.Entities;
using Unity.Mathematics;
using Transform = UnityEngine.Transform;

public class GameGeneralConfig : MonoBehaviour, IServiceEntry
{
    /// <summary>
    /// Header and Space only group fields in the Inspector and have no effect at runtime.
    /// </summary>
    [Header("Runtime profile")]
    [Space(5)]
    public ClientRuntimeMode runtimeMode;

    public WebGLLaunchSource webGLLaunchSource;
    public bool isConferenceActive = false;
    public bool toDebugRequestsTime;
    public bool toClearRoomCache;

    [Header("Model testing")]
    [Space(5)]
    public ModelTestingMode modelTestingMode;

    public GalleryLoadingMode modelTestingGalleryLoadingMode;

    [Header("Model viewer defaults")]
    [Space(5)]
    public bool modelDefaultAutoRotate;

    public bool modelDefaultUseOrthographic;

    public bool modelDefaultRightPanelOpened;

    [Header("Skybox defaults")]
    [Space(5)]
    public int modelDefaultSkyboxIndex;

    public Material modelDefaultSkyboxMaterial;

    public bool modelLoadTimingLogsEnabled;

    [Header("Model loading")]
    [Space(5)]
    public bool modelTriLibUseCoroutines;

    [Header("WebGL diagnostics/build")]
    [Space(5)]
    public bool webGLReleaseOptimizations;

    public bool webGLFrameStallLoggerEnabled;

    [Header("Tags / Colors")]
    [Space(5)]
    public TagColorsConfig tagColorsConfig;

    public bool HasConfiguredModelTesting()
    {
        // Any mode other than Local or Web counts as not configured.
        switch (modelTestingMode)
        {
            case ModelTestingMode.Local:
                return HasConfiguredLocalModelTesting();
            case ModelTestingMode.Web:
                return HasConfiguredRemoteModelTesting();
            default:
                return false;
        }
    }

    public bool HasConfiguredLocalModelTesting()
    {
        string absolutePath = GetModelTestingLocalFolderAbsolute();
        // The folder must already exist on disk, so a path that is set but not yet created reports
        // false.
        return !string.IsNullOrWhiteSpace(absolutePath) && Directory.Exists(absolutePath);
    }

    public bool HasConfiguredRemoteModelTesting()
    {
        if (modelTestingRemoteItems == null || modelTestingRemoteItems.Count == 0)
            return false;

        // One entry with a non-blank RemoteUrl is enough; null entries and blank URLs are skipped.
        for (int i = 0; i < modelTestingRemoteItems.Count; i++)
        {
            TestModelGalleryItem item = modelTestingRemoteItems[i];
            if (item != null && !string.IsNullOrWhiteSpace(item.RemoteUrl))
                return true;
        }

        return false;
    }

    public string GetModelTestingLocalFolderAbsolute()
    {
        if (string.IsNullOrWhiteSpace(modelTestingLocalFolderRelative))
            return string.Empty;

        // Backslashes become slashes and leading slashes are removed, so Path.Combine does not
        // treat the value as rooted and drop persistentDataPath; for example "\model-testing "
        // becomes "model-testing".
        string normalizedPath = modelTestingLocalFolderRelative.Replace("\\", "/").Trim();
        normalizedPath = normalizedPath.TrimStart('/');
        // A value made only of slashes, such as "/", is empty after trimming and maps to
        // persistentDataPath itself.
        if (string.IsNullOrWhiteSpace(normalizedPath))
            return Application.persistentDataPath;

        return Path.Combine(Application.persistentDataPath, normalizedPath);
    }

    public ClientRuntimeMode ResolveRuntimeMode(ProjectLaunchCommand launchCommand = null)
    {
        // An explicit Inspector mode wins, then a non-Auto mode from the launch command, and
        // otherwise NativeFull. For example, Auto with a command carrying WebGLCompact resolves to
        // WebGLCompact, so IsWebGLRuntime and IsCompactRuntime both return true.
        if (runtimeMode != ClientRuntimeMode.Auto)
            return runtimeMode;

        if (launchCommand != null && launchCommand.RuntimeMode != ClientRuntimeMode.Auto)
            return launchCommand.RuntimeMode;

        return ClientRuntimeMode.NativeFull;
    }

    public bool IsWebGLRuntime(ProjectLaunchCommand launchCommand = null)
    {
        var mode = ResolveRuntimeMode(launchCommand);
        return mode == ClientRuntimeMode.WebGLFull || mode == ClientRuntimeMode.WebGLCompact;
    }

    public bool IsCompactRuntime(ProjectLaunchCommand launchCommand = null)
    {
        return ResolveRuntimeMode(launchCommand) == ClientRuntimeMode.WebGLCompact;
    }

    /// <summary>
    /// Public fields declared after the methods still appear in the Inspector, because Unity
    /// serializes them regardless of where they sit in the class.
    /// </summary>
    public int maxRelayConnections = 49;

    [Header("Web requests settings")]
    [Space(5)]
    public int ticksBetweenUpdateSend = 1000;

    public int TIME_BEFORE_CANCELATION = 5000;
    public bool showConnectionDebugInfo = true;
    public string apiUrl = "https://api.metaverse-service.example/metaverse/api/";

    [Header("Scene names")]
    [Space(5)]
    public string hubSceneName = "folding_hub";

    public string gameSceneName = "GameRoom";
    public string contentSceneName = "ContentScene";
    public string modelSceneName = "ModelView";
    public string modelEditorSceneName = "ModelEditor";

    [Header("Caching settings")]
    [Space(5)]
    public string relativeCachePath = "/content-cache";

    public string pictureCachePath = "/picture-cache";
    public string archiveCachePath = "/archive-cache";
    public string modelCachePath = "/model-cache";

    public bool modelTestingUseAsFallbackWhenProjectHasNoModels = true;
    /// <summary>
    /// GetModelTestingLocalFolderAbsolute resolves this against persistentDataPath and strips the
    /// leading slash of the default value.
    /// </summary>
    public string modelTestingLocalFolderRelative = "/model-testing";
    /// <summary>
    /// Starts as an empty list, which HasConfiguredRemoteModelTesting treats the same as null.
    /// </summary>
    public List<TestModelGalleryItem> modelTestingRemoteItems = new List<TestModelGalleryItem>();
    public ModelSceneMenuMode modelTestingMenuMode = ModelSceneMenuMode.Full;
    public float modelDefaultAutoRotateSpeed = 20f;

    [Header("Model camera defaults")]
    [Space(5)]
    public float modelCameraRotationSensitivity = 250f;

    public float modelCameraMoveSpeed = 15f;
    public float modelCameraBoostedMoveSpeed = 35f;
    public float modelCameraZoomSpeed = 3000f;
    public float modelCameraZoomFollowSpeed = 20f;
    public float modelCameraMinScale = 1f;
    public float modelCameraMaxScale = 20f;
    public float modelCameraFitPadding = 1.2f;
    public float modelCameraTweenDuration = 0.35f;

    [Header("Model environment defaults")]
    [Space(5)]
    [Range(0f, 10f)]
    public float modelDefaultDirectionalLightIntensity = 1f;

    [Range(-90f, 90f)]
    public float modelDefaultDirectionalLightVertical = 35f;

    [Range(-180f, 180f)]
    public float modelDefaultDirectionalLightYaw = -30f;

    public Color modelDefaultDirectionalLightColor = Color.white;

    [Range(0f, 8f)]
    public float modelDefaultSkyboxExposure = 1f;

    public Color modelDefaultSkyboxTint = Color.white;
    public List<Material> modelSkyboxOptions = new List<Material>();

    [Header("Model UI defaults")]
    [Space(5)]
    public float modelRightPanelTweenDuration = 0.25f;

    [Min(1)]
    public int modelTriLibMaxCoroutineDelayInMS = 16;

    [Range(5, 300)]
    public int modelLoadTimeoutSeconds = 30;

    public bool modelCancelCurrentLoadOnNewRequest = true;

    public bool webGLRenderingDiagnosticsEnabled = true;

    [Min(1f)]
    public float webGLMaxDprDesktop = 1.25f;

    [Min(1f)]
    public float webGLMaxDprMobile = 2f;

    [Range(0.5f, 2f)]
    public float webGLRenderScale = 1f;

    public bool webGLDisableSoftShadowsOnMobile = true;

    [Header("Loading screen")]
    [Space(5)]
    public float spriteRotationSpeed = -100f;

    public float loadingTime = .5f;
    public string tagColorsFileName = "TagColors.txt";
}
