using System;

/// <summary>Editor capability mask: a feature's UI and hotkeys exist only when its bit is set.</summary>
[Flags]
public enum EditorCaps : uint
{
    None = 0,
    Import = 1u << 0, Export = 1u << 1, Persist = 1u << 2, ClearScene = 1u << 3,
    ProjectLibrary = 1u << 4, Primitives = 1u << 5, Hierarchy = 1u << 6, Transform = 1u << 7,
    Gizmos = 1u << 8, MultiSelect = 1u << 9, ContextMenu = 1u << 10, Arrange = 1u << 11,
    Groups = 1u << 12, Duplicate = 1u << 13, Materials = 1u << 14, PostFx = 1u << 15,
    SkyColor = 1u << 16, EnvAdvanced = 1u << 17, Lights = 1u << 18, CameraSettings = 1u << 19,
    Grid = 1u << 20, RenderModes = 1u << 21, Stats = 1u << 22, Animation = 1u << 23,
    Annotations = 1u << 24, Interactions = 1u << 25, Colliders = 1u << 26, UseLabels = 1u << 27,
    Measure = 1u << 28, PlayMode = 1u << 29, ViewNav = 1u << 30, CanSwitchMode = 1u << 31,
}

/// <summary>Shell and session behaviour bits, gated alongside <see cref="EditorCaps"/>.</summary>
[Flags]
public enum EditorCapsExt
{
    None = 0,
    RestrictedShell = 1 << 0, ViewerClutterHide = 1 << 1, CompactShell = 1 << 2, SingleModel = 1 << 3,
    FullShell = 1 << 4, Autosave = 1 << 5, CacheAssetsOnImport = 1 << 6, RestoreOnOpen = 1 << 7,
    SubModels = 1 << 8,
}

/// <summary>A Full/Compact switch owned by a shell (editor or viewer).</summary>
public interface IUiModeSwitch
{
    bool IsCompact { get; }
    void SetCompact(bool compact);
    void ToggleCompact();
}
