using System;
using System.Reflection;
using UnityEngine;
using UnityEngine.Scripting;

// Per-scene settings: default camera, skybox environment, post-processing,
// fog and the reference grid.
[Preserve]
public class SceneSettings : MonoBehaviour
{
    // Default scene camera: last viewport view, restored on reopen.
    [Header("Default camera")]
    public bool HasCamera;
    public Vector3 CamPos;
    public Quaternion CamRot = Quaternion.identity;
    public float CamFov = 60f;

    [Header("Environment")]
    public float Exposure = 1f;       // material _Exposure — global gain
    public float Rotation;            // material _Rotation
    // Not serialized.
    [NonSerialized] public Texture2D SkyboxSource;
    public float Ambient = 1f;        // RenderSettings.ambientIntensity
    /// <summary>
    /// 0.10980392 is 28/255 and 0.1254902 is 32/255, a dark blue-grey.
    /// </summary>
    public Color Tint = new Color(0.10980392f, 0.10980392f, 0.1254902f, 1f); // uniform → material _Tint
    public int PresetIndex = CubemapBuilder.FlatPresetIndex;  // bundled cubemap preset

    // Post-processing: master switch over the runtime-built URP Volume profile.
    [Header("Post-processing (URP Volume)")]
    public bool PostEnabled;
    // Bloom
    public bool BloomEnabled;
    public float BloomIntensity = 0.6f;
    public float BloomThreshold = 0.9f;
    public float BloomScatter = 0.7f;
    public Color BloomTint = Color.white;
    public float BloomClamp = 65472f;
    public float BloomDirtIntensity;
    [NonSerialized] public Texture BloomDirtTexture;
    // White balance + color grading
    public bool WhiteBalanceEnabled;
    public float WhiteBalanceTemperature;
    public float WhiteBalanceTint;
    public bool ColorAdjustmentsEnabled;
    public float ColorPostExposure;
    public float ColorContrast;
    public float ColorSaturation;
    public float ColorHueShift;
    public Color ColorFilter = Color.white;
    public float ColorFilterIntensity = 1f;
    public bool TonemappingEnabled;
    public int TonemapMode = 1;
    // Vignette
    public bool VignetteEnabled;
    public Color VignetteColor = Color.black;
    public float VignetteIntensity = 0.3f;
    public float VignetteSmoothness = 0.4f;
    public bool VignetteRounded;

    // Post-processing: the remaining URP effects.
    [Header("Post-processing (all remaining URP effects)")]
    public bool DofEnabled;
    public int DofMode;
    public float DofGaussStart = 10f, DofGaussEnd = 30f, DofGaussMaxRadius = 1f;
    public float DofFocusDistance = 10f, DofFocalLength = 50f, DofAperture = 5.6f;
    public bool GrainEnabled;
    public int GrainType;               // FilmGrainLookup.Thin1
    public float GrainIntensity = 0.3f, GrainResponse = 0.8f;
    public bool ChromAbEnabled;
    public float ChromAbIntensity = 0.2f;
    public bool LensDistortionEnabled;
    public float LensDistortionIntensity, LensDistortionScale = 1f;
    public bool MotionBlurEnabled;
    public float MotionBlurIntensity = 0.5f, MotionBlurClamp = 0.05f;
    public bool PaniniEnabled;
    public float PaniniDistance = 0.5f, PaniniCrop = 1f;
    public bool SplitToningEnabled;
    public Color SplitShadows = new Color(0.5f, 0.5f, 0.5f, 1f);
    public Color SplitHighlights = new Color(0.5f, 0.5f, 0.5f, 1f);
    public float SplitBalance;
    public bool SmhEnabled;
    public Color SmhShadows = Color.white, SmhMidtones = Color.white, SmhHighlights = Color.white;
    public float SmhShadowsWeight, SmhMidtonesWeight, SmhHighlightsWeight;
    public bool LggEnabled;
    public Color LggLift = Color.white, LggGamma = Color.white, LggGain = Color.white;
    public float LggLiftWeight, LggGammaWeight, LggGainWeight;
    public bool MixerEnabled;
    /// <summary>
    /// The channel mixer starts as identity: each output channel takes 100% of its own input and 0%
    /// of the others.
    /// </summary>
    public float MixRedR = 100f;
    public float MixRedG, MixRedB;
    public float MixGreenR, MixGreenG = 100f, MixGreenB;
    public float MixBlueR, MixBlueG, MixBlueB = 100f;

    // Fog is NOT a Volume effect: it lives in RenderSettings and is
    // applied explicitly (ApplyFog).
    [Header("Fog (RenderSettings, not a Volume effect)")]
    public bool FogEnabled;
    public int FogMode = 1;             // FogMode.Linear
    public Color FogColor = new Color(0.6f, 0.65f, 0.7f, 1f);
    public float FogDensity = 0.02f;
    /// <summary>
    /// Linear fog goes from none at 10 units to full at 80.
    /// </summary>
    public float FogStart = 10f, FogEnd = 80f;

    [Header("Reference grid")]
    public bool GridEnabled = true;
    public float GridSize = 20f;
    public float GridCellSize = 1f;
    public Color GridColor = new Color(1f, 1f, 1f, 0.25f);

    // Generic reset to each field's declared default. No
    // hand-written per-field list: a temporary instance on an inactive
    // GameObject holds the field-initializer defaults, and reflection copies
    // every public instance field, so new fields are covered automatically.
    // The temporary GameObject is destroyed afterwards.
    public void ResetToDefaults()
    {
        var go = new GameObject("~SceneSettingsDefaults");
        go.SetActive(false);               // suppress Awake on AddComponent
        try
        {
            // The fresh component holds only field-initializer values. Fields without an
            // initializer come back as false, zero or null.
            var def = go.AddComponent<SceneSettings>();
            // Also matches the [NonSerialized] public fields, so SkyboxSource and BloomDirtTexture
            // are reset to null as well.
            var fields = typeof(SceneSettings).GetFields(
                BindingFlags.Instance | BindingFlags.Public);

            // Guard: if Unity managed-code stripping removed all reflected
            // field accesses, we would copy 0 fields and reset nothing. Surface
            // that loudly instead of silently leaving the UI unchanged.
            if (fields.Length == 0)
            {
                Debug.LogWarning("[SceneSettings] ResetToDefaults found no fields — reset skipped (stripped?).");
                // The finally block still destroys the temporary object on this early return.
                return;
            }

            for (int i = 0; i < fields.Length; i++)
                fields[i].SetValue(this, fields[i].GetValue(def));
        }
        finally
        {
            // Destroy is used in play mode. In edit mode DestroyImmediate is used instead, since
            // Destroy isn't allowed outside play mode.
            if (Application.isPlaying) Destroy(go);
            else DestroyImmediate(go);
        }
    }
}
