// Stand-in for Unity's SRP/URP runtime types (Volume, VolumeProfile, volume overrides and parameters, renderer features, pipeline assets, GraphicsSettings, QualitySettings): values kept as set, nothing rendered.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public static class QualitySettings
    {
        public static RenderPipelineAsset renderPipeline { get; set; }
        public static int vSyncCount { get; set; } = 1;
    }
}

namespace UnityEngine.Rendering
{
    public abstract class RenderPipelineAsset : ScriptableObject { }

    public static class GraphicsSettings
    {
        public static RenderPipelineAsset defaultRenderPipeline { get; set; }
    }

    public abstract class VolumeParameter
    {
        public bool overrideState;
    }

    [Serializable]
    public class VolumeParameter<T> : VolumeParameter
    {
        protected T m_Value;
        public VolumeParameter(T value = default, bool overrideState = false) { m_Value = value; this.overrideState = overrideState; }
        public virtual T value { get => m_Value; set => m_Value = value; }
    }

    [Serializable] public class FloatParameter : VolumeParameter<float> { public FloatParameter(float value, bool overrideState = false) : base(value, overrideState) { } }
    [Serializable] public class BoolParameter : VolumeParameter<bool> { public BoolParameter(bool value, bool overrideState = false) : base(value, overrideState) { } }
    [Serializable] public class ColorParameter : VolumeParameter<Color> { public ColorParameter(Color value, bool overrideState = false) : base(value, overrideState) { } }
    [Serializable] public class Vector4Parameter : VolumeParameter<Vector4> { public Vector4Parameter(Vector4 value, bool overrideState = false) : base(value, overrideState) { } }
    [Serializable] public class TextureParameter : VolumeParameter<Texture> { public TextureParameter(Texture value, bool overrideState = false) : base(value, overrideState) { } }

    [Serializable]
    public class MinFloatParameter : FloatParameter
    {
        public float min;
        public MinFloatParameter(float value, float min, bool overrideState = false) : base(value, overrideState) { this.min = min; }
        public override float value { get => m_Value; set => m_Value = Mathf.Max(value, min); }
    }

    [Serializable]
    public class ClampedFloatParameter : FloatParameter
    {
        public float min, max;
        public ClampedFloatParameter(float value, float min, float max, bool overrideState = false) : base(value, overrideState) { this.min = min; this.max = max; }
        public override float value { get => m_Value; set => m_Value = Mathf.Clamp(value, min, max); }
    }

    public class VolumeComponent : ScriptableObject
    {
        public bool active = true;
        internal void SetAllOverrides(bool state)
        {
            foreach (var f in GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                if (f.GetValue(this) is VolumeParameter p) p.overrideState = state;
        }
    }

    public sealed class VolumeProfile : ScriptableObject
    {
        public List<VolumeComponent> components = new();
        public bool TryGet<T>(out T component) where T : VolumeComponent
        {
            // TryGet here also matches a subclass of T, whereas Unity's VolumeProfile matches only
            // the exact type.
            foreach (var c in components) if (c is T t) { component = t; return true; }
            component = null;
            return false;
        }
        public T Add<T>(bool overrides = false) where T : VolumeComponent
        {
            if (TryGet<T>(out _)) throw new InvalidOperationException("Component already exists in the volume");
            var c = CreateInstance<T>();
            c.SetAllOverrides(overrides);
            components.Add(c);
            return c;
        }
    }

    public class Volume : MonoBehaviour
    {
        public VolumeProfile sharedProfile;
    }
}

namespace UnityEngine.Rendering.Universal
{
    public enum TonemappingMode { None, Neutral, ACES }
    public enum DepthOfFieldMode { Off, Gaussian, Bokeh }
    public enum FilmGrainLookup { Thin1, Thin2, Medium1, Medium2, Medium3, Medium4, Medium5, Medium6, Large01, Large02 }

    public sealed class UniversalRenderPipelineAsset : RenderPipelineAsset { }

    public abstract class ScriptableRendererFeature : ScriptableObject
    {
        /// <summary>
        /// SetActive does nothing in this stub, whereas Unity sets the feature's isActive flag and
        /// skips the feature while it is inactive.
        /// </summary>
        public void SetActive(bool active) { }
    }

    public class UniversalAdditionalCameraData : MonoBehaviour
    {
        public bool renderPostProcessing { get; set; }
    }

    public static class CameraExtensions
    {
        public static UniversalAdditionalCameraData GetUniversalAdditionalCameraData(this Camera camera)
            => camera.TryGetComponent(out UniversalAdditionalCameraData d) ? d : camera.gameObject.AddComponent<UniversalAdditionalCameraData>();
    }

    [Serializable] public sealed class TonemappingModeParameter : VolumeParameter<TonemappingMode> { public TonemappingModeParameter(TonemappingMode value, bool overrideState = false) : base(value, overrideState) { } }
    [Serializable] public sealed class DepthOfFieldModeParameter : VolumeParameter<DepthOfFieldMode> { public DepthOfFieldModeParameter(DepthOfFieldMode value, bool overrideState = false) : base(value, overrideState) { } }
    [Serializable] public sealed class FilmGrainLookupParameter : VolumeParameter<FilmGrainLookup> { public FilmGrainLookupParameter(FilmGrainLookup value, bool overrideState = false) : base(value, overrideState) { } }

    public sealed class Bloom : VolumeComponent
    {
        public MinFloatParameter threshold = new(0.9f, 0f), intensity = new(0f, 0f), clamp = new(65472f, 0f), dirtIntensity = new(0f, 0f);
        public ClampedFloatParameter scatter = new(0.7f, 0f, 1f);
        public ColorParameter tint = new(Color.white);
        public TextureParameter dirtTexture = new(null);
    }

    public sealed class WhiteBalance : VolumeComponent
    {
        public ClampedFloatParameter temperature = new(0f, -100f, 100f), tint = new(0f, -100f, 100f);
    }

    public sealed class ColorAdjustments : VolumeComponent
    {
        public FloatParameter postExposure = new(0f);
        public ClampedFloatParameter contrast = new(0f, -100f, 100f), hueShift = new(0f, -180f, 180f), saturation = new(0f, -100f, 100f);
        public ColorParameter colorFilter = new(Color.white);
    }

    public sealed class Tonemapping : VolumeComponent
    {
        public TonemappingModeParameter mode = new(TonemappingMode.None);
    }

    public sealed class Vignette : VolumeComponent
    {
        public ColorParameter color = new(Color.black);
        public ClampedFloatParameter intensity = new(0f, 0f, 1f), smoothness = new(0.2f, 0.01f, 1f);
        public BoolParameter rounded = new(false);
    }

    public sealed class DepthOfField : VolumeComponent
    {
        public DepthOfFieldModeParameter mode = new(DepthOfFieldMode.Off);
        public MinFloatParameter gaussianStart = new(10f, 0f), gaussianEnd = new(30f, 0f), focusDistance = new(10f, 0.1f);
        public ClampedFloatParameter gaussianMaxRadius = new(1f, 0.5f, 1.5f), focalLength = new(50f, 1f, 300f), aperture = new(5.6f, 1f, 32f);
    }

    public sealed class FilmGrain : VolumeComponent
    {
        public FilmGrainLookupParameter type = new(FilmGrainLookup.Thin1);
        public ClampedFloatParameter intensity = new(0f, 0f, 1f), response = new(0.8f, 0f, 1f);
    }

    public sealed class ChromaticAberration : VolumeComponent
    {
        public ClampedFloatParameter intensity = new(0f, 0f, 1f);
    }

    public sealed class LensDistortion : VolumeComponent
    {
        public ClampedFloatParameter intensity = new(0f, -1f, 1f), scale = new(1f, 0.01f, 5f);
    }

    public sealed class MotionBlur : VolumeComponent
    {
        public ClampedFloatParameter intensity = new(0f, 0f, 1f), clamp = new(0.05f, 0f, 0.2f);
    }

    public sealed class PaniniProjection : VolumeComponent
    {
        public ClampedFloatParameter distance = new(0f, 0f, 1f), cropToFit = new(1f, 0f, 1f);
    }

    public sealed class SplitToning : VolumeComponent
    {
        public ColorParameter shadows = new(Color.grey), highlights = new(Color.grey);
        public ClampedFloatParameter balance = new(0f, -100f, 100f);
    }

    public sealed class ShadowsMidtonesHighlights : VolumeComponent
    {
        public Vector4Parameter shadows = new(new Vector4(1f, 1f, 1f, 0f)), midtones = new(new Vector4(1f, 1f, 1f, 0f)), highlights = new(new Vector4(1f, 1f, 1f, 0f));
    }

    public sealed class LiftGammaGain : VolumeComponent
    {
        public Vector4Parameter lift = new(new Vector4(1f, 1f, 1f, 0f)), gamma = new(new Vector4(1f, 1f, 1f, 0f)), gain = new(new Vector4(1f, 1f, 1f, 0f));
    }

    public sealed class ChannelMixer : VolumeComponent
    {
        public ClampedFloatParameter redOutRedIn = new(100f, -200f, 200f), redOutGreenIn = new(0f, -200f, 200f), redOutBlueIn = new(0f, -200f, 200f),
            greenOutRedIn = new(0f, -200f, 200f), greenOutGreenIn = new(100f, -200f, 200f), greenOutBlueIn = new(0f, -200f, 200f),
            blueOutRedIn = new(0f, -200f, 200f), blueOutGreenIn = new(0f, -200f, 200f), blueOutBlueIn = new(100f, -200f, 200f);
    }
}
