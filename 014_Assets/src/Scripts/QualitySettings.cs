/*
 * Applies a quality preset chosen by enum value from a serialized list, using the first non-null
 * preset whose quality matches. Applying swaps the render pipeline asset for both the graphics
 * default and the current quality level, sets vsync and the target frame rate, then toggles four
 * renderer features. Failures become a false return with optional logging instead of an exception.
 * The class name shadows Unity's own, hence the fully qualified UnityEngine.QualitySettings.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;

public class QualitySettings : MonoBehaviour, IServiceEntry
{
    [SerializeField]
    private List<QualityPreset> _qualityPresets = new List<QualityPreset>();

    public void SetPresetActive(QualityPresetEnum presetEnum)
    {
        TrySetPresetActive(presetEnum);
    }

    public bool TrySetPresetActive(QualityPresetEnum presetEnum, bool logErrors = true)
    {
        var preset = _qualityPresets.Find(t => t != null && t.quality == presetEnum);
        if (preset == null)
        {
            if (logErrors)
                Debug.LogWarning("QUALITY: No such quality preset");
            return false;
        }

        return ApplyQualityPresetSafe(preset, logErrors);
    }

    private bool ApplyQualityPresetSafe(QualityPreset preset, bool logErrors)
    {
        try
        {
            ApplyQualityPreset(preset);
            return true;
        }
        catch (Exception e)
        {
            if (logErrors)
                Debug.LogError($"QUALITY: Apply failed for preset {preset.name}: {e}");
            return false;
        }
    }

    private void ApplyQualityPreset(QualityPreset preset)
    {
        if (preset == null)
            return;

        // 1) Apply URP asset (runtime-safe)
        if (preset.pipelineAsset != null)
        {
            // Each pipeline setting is written only when it differs from the current one.
            if (GraphicsSettings.defaultRenderPipeline != preset.pipelineAsset)
                GraphicsSettings.defaultRenderPipeline = preset.pipelineAsset;

            if (UnityEngine.QualitySettings.renderPipeline != preset.pipelineAsset)
                UnityEngine.QualitySettings.renderPipeline = preset.pipelineAsset;
        }

        // 2) Perf
        UnityEngine.QualitySettings.vSyncCount = preset.vsync ? 1 : 0;
        Application.targetFrameRate = preset.targetFPS;

        SetFeatureActiveSafe(preset.ssaoFeature, preset.screenSpaceAmbientOcclusion);
        SetFeatureActiveSafe(preset.reflectionsFeature, preset.screenSpaceReflections);
        SetFeatureActiveSafe(preset.fogFeature, preset.volumetricFog);
        SetFeatureActiveSafe(preset.decalsFeature, preset.decals);
    }

    private void SetFeatureActiveSafe(ScriptableRendererFeature feature, bool active)
    {
        if (feature == null)
            return;

        // A feature that throws is skipped silently, so the remaining features still get set.
        try { feature.SetActive(active); }
        catch {  }
    }
}
