/*
 * Asset describing one quality level, selected by its quality value. It holds the render pipeline
 * asset to switch to, vsync and frame-rate targets, and on/off targets for renderer features.
 */
using UnityEngine;
using UnityEngine.Rendering.Universal;

[CreateAssetMenu(fileName = "QualityPreset", menuName = "Settings/Quality Preset (Runtime Safe)")]
public class QualityPreset : ScriptableObject
{
    public QualityPresetEnum quality;

    [Header("URP Asset")]
    public UniversalRenderPipelineAsset pipelineAsset;

    /// <summary>
    /// These two flags, like the SSAO and decal flags, toggle the matching feature reference only
    /// when that reference is assigned.
    /// </summary>
    public bool screenSpaceReflections;
    public bool volumetricFog;

    // Optional direct feature refs (best for builds)
    [Header("Optional explicit feature refs (recommended for builds)")]
    public ScriptableRendererFeature ssaoFeature;
    public ScriptableRendererFeature reflectionsFeature;
    public ScriptableRendererFeature fogFeature;
    public ScriptableRendererFeature decalsFeature;

    [Header("Renderer Features (bool targets)")]
    public bool screenSpaceAmbientOcclusion = true;
    public bool decals = true;
    public bool reflectionProbes = true;

    [Header("Lighting")]
    [Range(0, 8)] public int pixelLightCount = 4;

    [Header("Performance Targets")]
    public bool vsync = true;
    public int targetFPS = 60;
}
