using System;

/// <summary>Export target: a plain scene GLB (with the editor sidecar chunk) or a self-contained project container.</summary>
public enum GlbExportMode { Glb = 0, Project = 1 }

/// <summary>Options of a scene export (SceneGlbExporter / ProjectSceneExporter).</summary>
[Serializable]
public class ExportOptimizationSettings
{
    public GlbExportMode exportMode = GlbExportMode.Glb;
    public bool useDraco;
    public int jpgQuality = 85;
    public int maxTextureSize = 2048;
    public bool meshesOnly;
    public bool embedPreview = true;
    public int previewSize = 256;
    public int previewQuality = 80;
    public bool lockExport;

    /// <summary>
    /// MemberwiseClone gives a full independent copy because every field is a value type or enum.
    /// </summary>
    public ExportOptimizationSettings Clone() => (ExportOptimizationSettings)MemberwiseClone();

    /// <summary>
    /// Copies each field by name, so a new field must be added here too. A null source leaves
    /// everything unchanged.
    /// </summary>
    public void CopyFrom(ExportOptimizationSettings o)
    {
        if (o == null) return;
        exportMode = o.exportMode; useDraco = o.useDraco; jpgQuality = o.jpgQuality;
        maxTextureSize = o.maxTextureSize; meshesOnly = o.meshesOnly; embedPreview = o.embedPreview;
        previewSize = o.previewSize; previewQuality = o.previewQuality; lockExport = o.lockExport;
    }
}
