using UnityEngine;

/// <summary>
/// Null means keep the slot's own value. Any new field must also be added to IsEmpty, Clear and
/// Clone, or it is ignored, survives a clear, or is lost on copy.
/// </summary>
public class MaterialOverride
{
    /// <summary>
    /// Identity only: IsEmpty ignores SlotIndex and SlotKey.
    /// </summary>
    public int SlotIndex;       // positional slot index
    public string SlotKey;      // opaque identity key
    public Color? BaseColor;    // null = no override (keep slot base color)
    public float? Metallic;     // null = no override
    public float? Smoothness;   // null = no override
    public Color? EmissionColor; // null = no override
    public float? AlphaCutoff;  // null = no override
    public int? SurfaceMode;    // null = no override
    public float? Opacity;      // null = no override (transparency amount 0..1)
    public float? EmissionIntensity; // null = no override (HDR emission multiplier)
    public float? NormalScale;  // null = no override
    public float? Occlusion;    // null = no override (AO strength 0..1)
    public Vector2? Tiling;     // null = no override (UV tiling X, Y)
    public bool? DoubleSided;   // null = no override
    public int? ShaderMode;     // null = no override
    /// <summary>
    /// IsEmpty treats an empty id like null, so "" also means no texture override.
    /// </summary>
    public string BaseMapId;    // null = no override (texture asset id)
    public string NormalMapId;  // null = no override
    public string EmissionMapId; // null = no override

    // Check if this override has any non-null properties
    public bool IsEmpty =>
        !BaseColor.HasValue && !Metallic.HasValue && !Smoothness.HasValue &&
        !EmissionColor.HasValue && !AlphaCutoff.HasValue && !SurfaceMode.HasValue &&
        !Opacity.HasValue && !EmissionIntensity.HasValue && !NormalScale.HasValue &&
        !Occlusion.HasValue && !Tiling.HasValue && !DoubleSided.HasValue &&
        !ShaderMode.HasValue &&
        string.IsNullOrEmpty(BaseMapId) && string.IsNullOrEmpty(NormalMapId) &&
        string.IsNullOrEmpty(EmissionMapId);

    // Clear all property values (but keep SlotIndex and SlotKey)
    public void Clear()
    {
        // Slot identity stays, so the override still targets the same slot and IsEmpty becomes
        // true.
        BaseColor = null;
        Metallic = null;
        Smoothness = null;
        EmissionColor = null;
        AlphaCutoff = null;
        SurfaceMode = null;
        Opacity = null;
        EmissionIntensity = null;
        NormalScale = null;
        Occlusion = null;
        Tiling = null;
        DoubleSided = null;
        ShaderMode = null;
        BaseMapId = null;
        NormalMapId = null;
        EmissionMapId = null;
    }

    // Clone this override into a new instance
    public MaterialOverride Clone()
    {
        // Each copied field is a nullable struct or an immutable string, so the copy shares no
        // mutable state with this instance.
        return new MaterialOverride
        {
            SlotIndex = this.SlotIndex,
            SlotKey = this.SlotKey,
            BaseColor = this.BaseColor,
            Metallic = this.Metallic,
            Smoothness = this.Smoothness,
            EmissionColor = this.EmissionColor,
            AlphaCutoff = this.AlphaCutoff,
            SurfaceMode = this.SurfaceMode,
            Opacity = this.Opacity,
            EmissionIntensity = this.EmissionIntensity,
            NormalScale = this.NormalScale,
            Occlusion = this.Occlusion,
            Tiling = this.Tiling,
            DoubleSided = this.DoubleSided,
            ShaderMode = this.ShaderMode,
            BaseMapId = this.BaseMapId,
            NormalMapId = this.NormalMapId,
            EmissionMapId = this.EmissionMapId
        };
    }
}
