using System;
using UnityEngine;

// Single source of truth for the Full/Compact EditorShell presets (capability masks).
//
// Resources/Modes/{Full,Compact} can hold ModePresetSO assets that OVERRIDE these
// defaults; if an asset is missing we fall back to the hard-coded presets below.

[Serializable]
public struct ModePreset : IEquatable<ModePreset>
{
    public readonly EditorCaps Caps;
    public readonly EditorCapsExt Ext;

    public ModePreset(EditorCaps caps, EditorCapsExt ext)
    {
        Caps = caps;
        Ext = ext;
    }

    public bool Equals(ModePreset other) => Caps == other.Caps && Ext == other.Ext;
    public override bool Equals(object obj) => obj is ModePreset other && Equals(other);
    public override int GetHashCode()
    {
        // The multiplier spreads Caps before the XOR so that equal bit patterns in the two masks
        // do not cancel out.
        unchecked { return ((int)Caps * 397) ^ (int)Ext; }
    }
    public override string ToString() => Caps + " | ext:" + Ext;
}

/// <summary>Data-only backing for Resources/Modes/{Full,Compact}: the capability masks plus
/// default launch dials.</summary>
[CreateAssetMenu(fileName = "ModePreset", menuName = "DORVILIN/Mode Preset")]
public class ModePresetSO : ScriptableObject
{
    /// <summary>
    /// These defaults match FullFallback, so a newly created asset starts as the Full preset.
    /// </summary>
    [Header("Structure — capability masks (a gate must pass BOTH)")]
    public EditorCaps Caps = EditorCaps.Import | EditorCaps.Export | EditorCaps.Persist |
                             EditorCaps.ClearScene | EditorCaps.ProjectLibrary | EditorCaps.Primitives |
                             EditorCaps.Hierarchy | EditorCaps.Transform | EditorCaps.Gizmos |
                             EditorCaps.MultiSelect | EditorCaps.ContextMenu | EditorCaps.Arrange |
                             EditorCaps.Groups | EditorCaps.Duplicate | EditorCaps.Materials |
                             EditorCaps.PostFx | EditorCaps.SkyColor | EditorCaps.EnvAdvanced |
                             EditorCaps.Lights | EditorCaps.CameraSettings | EditorCaps.Grid |
                             EditorCaps.RenderModes | EditorCaps.Stats | EditorCaps.Animation |
                             EditorCaps.Annotations | EditorCaps.Interactions | EditorCaps.Colliders |
                             EditorCaps.UseLabels | EditorCaps.Measure | EditorCaps.PlayMode |
                             EditorCaps.ViewNav | EditorCaps.CanSwitchMode;
    /// <summary>
    /// The complement sets every other bit as well, including ones without a named flag.
    /// </summary>
    public EditorCapsExt Ext = ~(EditorCapsExt.RestrictedShell | EditorCapsExt.ViewerClutterHide | EditorCapsExt.CompactShell | EditorCapsExt.SingleModel);

    [Header("Default dials — fallbacks the launch resolver (R4) overrides per launch")]
    public ModelViewerLaunchQuality Quality;
    public ModelViewerCameraMode CameraMode;
    public ModelViewerBackgroundMode Background;
    public bool AutoRotate;

    public ModePreset ToPreset() => new ModePreset(Caps, Ext);
    public LaunchTuning ToTuning() => new LaunchTuning
    {
        Quality = Quality,
        CameraMode = CameraMode,
        Background = Background,
        AutoRotate = AutoRotate,
    };
}

/// <summary>Global Full/Compact mode: the active capability preset, chosen from the launch URL
/// and switchable at runtime.</summary>
public static class EditorMode
{
    // Hard-coded fallback presets, used when no Resources/Modes assets exist.
    private static readonly ModePreset FullFallback = new ModePreset(
        EditorCaps.Import | EditorCaps.Export | EditorCaps.Persist | EditorCaps.ClearScene |
        EditorCaps.ProjectLibrary | EditorCaps.Primitives | EditorCaps.Hierarchy |
        EditorCaps.Transform | EditorCaps.Gizmos | EditorCaps.MultiSelect | EditorCaps.ContextMenu |
        EditorCaps.Arrange | EditorCaps.Groups | EditorCaps.Duplicate | EditorCaps.Materials |
        EditorCaps.PostFx | EditorCaps.SkyColor | EditorCaps.EnvAdvanced | EditorCaps.Lights |
        EditorCaps.CameraSettings | EditorCaps.Grid | EditorCaps.RenderModes | EditorCaps.Stats |
        EditorCaps.Animation | EditorCaps.Annotations | EditorCaps.Interactions | EditorCaps.Colliders |
        EditorCaps.UseLabels | EditorCaps.Measure | EditorCaps.PlayMode | EditorCaps.ViewNav |
        EditorCaps.CanSwitchMode,
        // Full Ext: everything except RestrictedShell and ViewerClutterHide.
        ~(EditorCapsExt.RestrictedShell | EditorCapsExt.ViewerClutterHide | EditorCapsExt.CompactShell | EditorCapsExt.SingleModel));

    private static readonly ModePreset CompactFallback = new ModePreset(
        // Compact: embedded viewer-style widget.
        EditorCaps.Import | EditorCaps.Export | EditorCaps.Persist | EditorCaps.SkyColor |
        EditorCaps.Lights | EditorCaps.CameraSettings | EditorCaps.CanSwitchMode,
        // Compact Ext: CompactShell + SingleModel.
        EditorCapsExt.CompactShell | EditorCapsExt.SingleModel);

    /// <summary>
    /// Only a placeholder; the first read through EnsureInit replaces it with the launch preset.
    /// </summary>
    private static ModePreset _current = FullFallback;

    /// <summary>Current preset (Full or Compact).</summary>
    public static ModePreset CurrentPreset { get { EnsureInit(); return _current; } }
    /// <summary>Current capability mask = preset caps.</summary>
    public static EditorCaps Current { get { EnsureInit(); return _current.Caps; } }
    /// <summary>Current extended mask.</summary>
    public static EditorCapsExt CurrentExt { get { EnsureInit(); return _current.Ext; } }

    /// <summary>
    /// True only when every requested bit is present, so None always passes.
    /// </summary>
    public static bool Has(EditorCaps caps) { EnsureInit(); return (_current.Caps & caps) == caps; }
    public static bool Has(EditorCapsExt caps) { EnsureInit(); return (_current.Ext & caps) == caps; }

    /// <summary>Raised AFTER the active preset has been committed.</summary>
    public static event Action Changed;

    /// <summary>Raised with the incoming preset BEFORE Current is touched.</summary>
    public static event Action<ModePreset> Switching;

    public static void SetPreset(ModePreset preset)
    {
        EnsureInit();
        // Setting the preset that is already active raises neither event.
        if (_current.Equals(preset)) return;
        // Switching handlers still see the old preset through Current.
        Switching?.Invoke(preset);
        _current = preset;
        Changed?.Invoke();
    }

    public static void ToggleCompact()
    {
        if (!Has(EditorCaps.CanSwitchMode)) return;
        // IsCompact is exact equality with the Compact preset, so any other preset toggles to
        // Compact.
        SetPreset(IsCompact ? Full : Compact);
    }
    public static bool IsCompact => CurrentPreset.Equals(Compact);

    // Lazily-resolved preset assets.
    private static ModePreset? _fullCache;
    private static ModePreset? _compactCache;
    /// <summary>
    /// Each asset is loaded once and then reused until ResetStatics.
    /// </summary>
    public static ModePreset Full => _fullCache ?? (_fullCache = Load("Modes/Full", FullFallback)).Value;
    public static ModePreset Compact => _compactCache ?? (_compactCache = Load("Modes/Compact", CompactFallback)).Value;

    private static bool _initialized;

    private static ModePreset Load(string resourcePath, ModePreset fallback)
    {
        ModePresetSO asset = Resources.Load<ModePresetSO>(resourcePath);
        return asset != null ? asset.ToPreset() : fallback;
    }

    /// <summary>Reset static state to uninitialized.</summary>
    public static void ResetStatics()
    {
        // Only Changed is cleared here; Switching handlers stay subscribed.
        Changed = null;
        _fullCache = null;
        _compactCache = null;
        _current = FullFallback;
        _initialized = false;
    }

    private static void EnsureInit()
    {
        if (_initialized) return;
        _initialized = true;
        _current = ParseLaunchPreset();
    }

    // A launch URL containing mode=lite starts Compact; anything else starts Full.
    private static ModePreset ParseLaunchPreset()
    {
        // With no launch URL the string is empty and the editor starts in Full.
        string url = Application.absoluteURL;
        // A plain case-insensitive substring test: "?Mode=LITE" also starts Compact.
        if (!string.IsNullOrEmpty(url) && url.IndexOf("mode=lite", StringComparison.OrdinalIgnoreCase) >= 0)
            return Compact;
        return Full;
    }
}

/// <summary>Scene service for the Full/Compact switch: re-applies every ModeGate whenever the
/// preset changes.</summary>
public class EditorModeService : MonoBehaviour, IUiModeSwitch
{
    public bool IsCompact => EditorMode.IsCompact;

    public void SetCompact(bool compact)
    {
        EditorMode.SetPreset(compact ? EditorMode.Compact : EditorMode.Full);
    }

    private void OnEnable()
    {
        // The gates are re-applied on preset changes only while this service is enabled.
        EditorMode.Changed += ApplyGates;
    }

    private void OnDisable()
    {
        EditorMode.Changed -= ApplyGates;
    }

    private void OnDestroy()
    {
        // Destroying the service resets the global mode, so the next scene re-reads the launch
        // URL.
        EditorMode.ResetStatics();
    }

    private void Start()
    {
        // Gates are applied once at startup, because no Changed event fires if the preset never
        // changes.
        ApplyGates();
    }

    public void ToggleCompact()
    {
        EditorMode.ToggleCompact();
    }

    public void ApplyGates()
    {
        // Inactive objects must be included because a gate hides its own GameObject; otherwise a
        // hidden gate could never be shown again.
        ModeGate[] gates = FindObjectsByType<ModeGate>(FindObjectsInactive.Include, FindObjectsSortMode.None);
        for (int i = 0; i < gates.Length; i++)
        {
            if (gates[i] != null)
                gates[i].Apply();
        }

        PinCompactSkybox();

        InspectorPanel inspector = EditorServices.Get<InspectorPanel>();
        if (inspector != null)
            inspector.RequestRefresh();
    }

    // Without the advanced environment controls, a scene with no sky chosen gets the flat preset.
    private static void PinCompactSkybox()
    {
        if (EditorMode.Has(EditorCaps.EnvAdvanced))
            return;

        SceneSettings settings = EditorServices.Get<SceneSettings>();
        if (settings == null)
            return;

        // Only a scene with neither a preset nor a custom skybox gets the flat preset; an existing
        // choice is kept.
        if (settings.PresetIndex < 0 && settings.SkyboxSource == null)
            settings.PresetIndex = CubemapBuilder.FlatPresetIndex;

        SceneSettingsOps.ApplyAll(settings);
    }
}

/// <summary>Shows its GameObject only while the current mode has the required capabilities.</summary>
public class ModeGate : MonoBehaviour
{
    [SerializeField] private EditorCaps _requires;
    // Both masks are left at None in most gates — None is a subset of everything, so a gate
    // constrained by only one mask behaves exactly as it did before this split.
    [SerializeField] private EditorCapsExt _requiresExt;

    public void Apply()
    {
        bool show = EditorMode.Has(_requires) && EditorMode.Has(_requiresExt);
        // SetActive is called only on a real change, so unchanged gates do not trigger enable or
        // disable callbacks.
        if (gameObject.activeSelf != show) gameObject.SetActive(show);
    }
}
