/*
 * Plain value snapshots used for undo: one for the grid settings, one for the post-processing,
 * quality and fog settings, and one for a single Light. Each pairs a static Capture that copies
 * the current values out with an ApplyTo that writes them all back. An undo step can therefore
 * hold a before copy and an after copy and restore either one. Because they are structs whose
 * fields are value types, a captured state does not change when the settings are edited later.
 */
using TriLibCore;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.UI;

/// <summary>Quality/scene-settings undo blocks.</summary>
public struct GridState
{
    public bool On;

    public float Size;

    public float Cell;
    public Color Color;

    /// <summary>
    /// Reads every grid field, so applying this value restores all four even if only one was
    /// edited.
    /// </summary>
    public static GridState Capture(SceneSettings s)
    {
        return new GridState { On = s.GridEnabled, Size = s.GridSize, Cell = s.GridCellSize, Color = s.GridColor };
    }

    /// <summary>
    /// Writes back all four values; a GridState created with new GridState() would turn the grid
    /// off with zero size and zero cell size.
    /// </summary>
    public void ApplyTo(SceneSettings s)
    {
        s.GridEnabled = On;
        s.GridSize = Size;
        s.GridCellSize = Cell;
        s.GridColor = Color;
    }
}

/// <summary>Everything a full post/quality edit can change, captured WHOLE per drag: the post volume's per-parameter *Enabled
/// gates + values, the whole-volume PostEnabled, and the DoF/grain/chromAb quality toggles. One of these per drag.</summary>
public struct PostState
{
    /// <summary>
    /// Whole-volume switch, stored apart from the per-effect *Enabled flags so both levels are
    /// restored.
    /// </summary>
    public bool PostEnabled;
    public bool BloomEnabled;

    /// <summary>
    /// Copied from BloomIntensity, BloomThreshold, BloomScatter, BloomClamp and BloomDirtIntensity;
    /// BloomDirt is the only one whose name differs.
    /// </summary>
    public float BloomIntensity, BloomThreshold, BloomScatter, BloomClamp, BloomDirt;

    public Color BloomTint;
    public bool WhiteBalanceEnabled;

    /// <summary>
    /// WbTemp and WbTint hold WhiteBalanceTemperature and WhiteBalanceTint.
    /// </summary>
    public float WbTemp, WbTint;
    public bool ColorAdjustmentsEnabled;

    /// <summary>
    /// Hold the Color* values, for example PostExposure from ColorPostExposure and Contrast from
    /// ColorContrast.
    /// </summary>
    public float PostExposure, Contrast, Saturation, HueShift;

    public Color ColorFilter;
    public float ColorFilterIntensity;
    public bool TonemappingEnabled;
    /// <summary>
    /// Mode values are kept as the raw ints SceneSettings exposes, and ApplyTo writes them back
    /// without any range check.
    /// </summary>
    public int TonemapMode;
    public bool VignetteEnabled;

    public Color VignetteColor;
    public float VignetteIntensity, VignetteSmoothness;
    public bool VignetteRounded;
    public bool DofEnabled;

    public int DofMode;
    /// <summary>
    /// DofGS, DofGE and DofGR hold DofGaussStart, DofGaussEnd and DofGaussMaxRadius; DofFD, DofFL
    /// and DofAp hold DofFocusDistance, DofFocalLength and DofAperture.
    /// </summary>
    public float DofGS, DofGE, DofGR, DofFD, DofFL, DofAp;
    public bool GrainEnabled;

    public int GrainType;
    public float GrainIntensity, GrainResponse;
    public bool ChromAbEnabled;

    public float ChromAbIntensity;
    /// <summary>
    /// LensEnabled and the two values below map to the LensDistortion* settings; MblurEnabled and
    /// the Mb* fields map to MotionBlur*.
    /// </summary>
    public bool LensEnabled;

    public float LensIntensity, LensScale;
    public bool MblurEnabled;

    public float MbIntensity, MbClamp;
    public bool PaniniEnabled;

    public float PaniniDistance, PaniniCrop;
    /// <summary>
    /// SplitEnabled pairs with SplitToningEnabled in SceneSettings.
    /// </summary>
    public bool SplitEnabled;

    public Color SplitShadows, SplitHighlights;
    public float SplitBalance;
    public bool SmhEnabled;

    /// <summary>
    /// SmhS, SmhM and SmhH hold SmhShadows, SmhMidtones and SmhHighlights, and the *W fields hold
    /// their weights.
    /// </summary>
    public Color SmhS, SmhM, SmhH;
    public float SmhSW, SmhMW, SmhHW;
    public bool LggEnabled;

    /// <summary>
    /// Lift, Gamma and Gain come from the Lgg* colours; LiftW, GammaW and GainW come from their
    /// weights.
    /// </summary>
    public Color Lift, Gamma, Gain;
    public float LiftW, GammaW, GainW;
    public bool MixerEnabled;

    /// <summary>
    /// The nine SceneSettings Mix* values, from MRR (MixRedR) through MBB (MixBlueB), in row order
    /// red, green, blue.
    /// </summary>
    public float MRR, MRG, MRB, MGR, MGG, MGB, MBR, MBG, MBB;
    public bool FogEnabled;

    public int FogMode;
    public Color FogColor;
    public float FogDensity, FogStart, FogEnd;

    /// <summary>
    /// Every field copied here must also be written in ApplyTo, and the reverse. A field present on
    /// only one side would be captured but never restored, or restored as the struct's default
    /// value.
    /// </summary>
    public static PostState Capture(SceneSettings s)
    {
        // The initializer order differs from the field order; only the name pairings matter.
        return new PostState
        {
            DofEnabled = s.DofEnabled,
            DofMode = s.DofMode,
            DofGS = s.DofGaussStart,
            DofGE = s.DofGaussEnd,
            DofGR = s.DofGaussMaxRadius,
            DofFD = s.DofFocusDistance,
            DofFL = s.DofFocalLength,
            DofAp = s.DofAperture,
            GrainEnabled = s.GrainEnabled,
            GrainType = s.GrainType,
            GrainIntensity = s.GrainIntensity,
            GrainResponse = s.GrainResponse,
            ChromAbEnabled = s.ChromAbEnabled,
            ChromAbIntensity = s.ChromAbIntensity,
            LensEnabled = s.LensDistortionEnabled,
            LensIntensity = s.LensDistortionIntensity,
            LensScale = s.LensDistortionScale,
            MblurEnabled = s.MotionBlurEnabled,
            MbIntensity = s.MotionBlurIntensity,
            MbClamp = s.MotionBlurClamp,
            PaniniEnabled = s.PaniniEnabled,
            PaniniDistance = s.PaniniDistance,
            PaniniCrop = s.PaniniCrop,
            SplitEnabled = s.SplitToningEnabled,
            SplitShadows = s.SplitShadows,
            SplitHighlights = s.SplitHighlights,
            SplitBalance = s.SplitBalance,
            SmhEnabled = s.SmhEnabled,
            SmhS = s.SmhShadows,
            SmhM = s.SmhMidtones,
            SmhH = s.SmhHighlights,
            SmhSW = s.SmhShadowsWeight,
            SmhMW = s.SmhMidtonesWeight,
            SmhHW = s.SmhHighlightsWeight,
            LggEnabled = s.LggEnabled,
            Lift = s.LggLift,
            Gamma = s.LggGamma,
            Gain = s.LggGain,
            LiftW = s.LggLiftWeight,
            GammaW = s.LggGammaWeight,
            GainW = s.LggGainWeight,
            MixerEnabled = s.MixerEnabled,
            MRR = s.MixRedR,
            MRG = s.MixRedG,
            MRB = s.MixRedB,
            MGR = s.MixGreenR,
            MGG = s.MixGreenG,
            MGB = s.MixGreenB,
            MBR = s.MixBlueR,
            MBG = s.MixBlueG,
            MBB = s.MixBlueB,
            FogEnabled = s.FogEnabled,
            FogMode = s.FogMode,
            FogColor = s.FogColor,
            FogDensity = s.FogDensity,
            FogStart = s.FogStart,
            FogEnd = s.FogEnd,
            PostEnabled = s.PostEnabled,
            BloomEnabled = s.BloomEnabled,
            BloomIntensity = s.BloomIntensity,
            BloomThreshold = s.BloomThreshold,
            BloomScatter = s.BloomScatter,
            BloomTint = s.BloomTint,
            BloomClamp = s.BloomClamp,
            BloomDirt = s.BloomDirtIntensity,
            WhiteBalanceEnabled = s.WhiteBalanceEnabled,
            WbTemp = s.WhiteBalanceTemperature,
            WbTint = s.WhiteBalanceTint,
            ColorAdjustmentsEnabled = s.ColorAdjustmentsEnabled,
            PostExposure = s.ColorPostExposure,
            Contrast = s.ColorContrast,
            Saturation = s.ColorSaturation,
            HueShift = s.ColorHueShift,
            ColorFilter = s.ColorFilter,
            ColorFilterIntensity = s.ColorFilterIntensity,
            TonemappingEnabled = s.TonemappingEnabled,
            TonemapMode = s.TonemapMode,
            VignetteEnabled = s.VignetteEnabled,
            VignetteColor = s.VignetteColor,
            VignetteIntensity = s.VignetteIntensity,
            VignetteSmoothness = s.VignetteSmoothness,
            VignetteRounded = s.VignetteRounded,
        };
    }

    /// <summary>
    /// Writes every field, so applying a before snapshot restores the whole block at once. Any of
    /// these settings changed after the capture by another path is overwritten too.
    /// </summary>
    public void ApplyTo(SceneSettings s)
    {
        s.DofEnabled = DofEnabled;
        s.DofMode = DofMode;
        s.DofGaussStart = DofGS;
        s.DofGaussEnd = DofGE;
        s.DofGaussMaxRadius = DofGR;
        s.DofFocusDistance = DofFD;
        s.DofFocalLength = DofFL;
        s.DofAperture = DofAp;
        s.GrainEnabled = GrainEnabled;
        s.GrainType = GrainType;
        s.GrainIntensity = GrainIntensity;
        s.GrainResponse = GrainResponse;
        s.ChromAbEnabled = ChromAbEnabled;
        s.ChromAbIntensity = ChromAbIntensity;
        s.LensDistortionEnabled = LensEnabled;
        s.LensDistortionIntensity = LensIntensity;
        s.LensDistortionScale = LensScale;
        s.MotionBlurEnabled = MblurEnabled;
        s.MotionBlurIntensity = MbIntensity;
        s.MotionBlurClamp = MbClamp;
        s.PaniniEnabled = PaniniEnabled;
        s.PaniniDistance = PaniniDistance;
        s.PaniniCrop = PaniniCrop;
        s.SplitToningEnabled = SplitEnabled;
        s.SplitShadows = SplitShadows;
        s.SplitHighlights = SplitHighlights;
        s.SplitBalance = SplitBalance;
        s.SmhEnabled = SmhEnabled;
        s.SmhShadows = SmhS;
        s.SmhMidtones = SmhM;
        s.SmhHighlights = SmhH;
        s.SmhShadowsWeight = SmhSW;
        s.SmhMidtonesWeight = SmhMW;
        s.SmhHighlightsWeight = SmhHW;
        s.LggEnabled = LggEnabled;
        s.LggLift = Lift;
        s.LggGamma = Gamma;
        s.LggGain = Gain;
        s.LggLiftWeight = LiftW;
        s.LggGammaWeight = GammaW;
        s.LggGainWeight = GainW;
        s.MixerEnabled = MixerEnabled;
        s.MixRedR = MRR;
        s.MixRedG = MRG;
        s.MixRedB = MRB;
        s.MixGreenR = MGR;
        s.MixGreenG = MGG;
        s.MixGreenB = MGB;
        s.MixBlueR = MBR;
        s.MixBlueG = MBG;
        s.MixBlueB = MBB;
        s.FogEnabled = FogEnabled;
        s.FogMode = FogMode;
        s.FogColor = FogColor;
        s.FogDensity = FogDensity;
        s.FogStart = FogStart;
        s.FogEnd = FogEnd;
        s.PostEnabled = PostEnabled;
        s.BloomEnabled = BloomEnabled;
        s.BloomIntensity = BloomIntensity;
        s.BloomThreshold = BloomThreshold;
        s.BloomScatter = BloomScatter;
        s.BloomTint = BloomTint;
        s.BloomClamp = BloomClamp;
        s.BloomDirtIntensity = BloomDirt;
        s.WhiteBalanceEnabled = WhiteBalanceEnabled;
        s.WhiteBalanceTemperature = WbTemp;
        s.WhiteBalanceTint = WbTint;
        s.ColorAdjustmentsEnabled = ColorAdjustmentsEnabled;
        s.ColorPostExposure = PostExposure;
        s.ColorContrast = Contrast;
        s.ColorSaturation = Saturation;
        s.ColorHueShift = HueShift;
        s.ColorFilter = ColorFilter;
        s.ColorFilterIntensity = ColorFilterIntensity;
        s.TonemappingEnabled = TonemappingEnabled;
        s.TonemapMode = TonemapMode;
        s.VignetteEnabled = VignetteEnabled;
        s.VignetteColor = VignetteColor;
        s.VignetteIntensity = VignetteIntensity;
        s.VignetteSmoothness = VignetteSmoothness;
        s.VignetteRounded = VignetteRounded;
    }
}

/// <summary>Scene light state for undo (per-light Inspector edits).</summary>
public struct LightState
{
    /// <summary>
    /// Only these six properties are captured; ApplyTo leaves all other Light properties as they
    /// are.
    /// </summary>
    public LightType Type;

    /// <summary>
    /// Range and SpotAngle are stored for every light type, so switching the type back on undo also
    /// brings back the earlier values.
    /// </summary>
    public float Intensity, Range, SpotAngle;
    public Color Color;
    public LightShadows Shadows;

    /// <summary>
    /// Reads the light directly, so l must not be null.
    /// </summary>
    public static LightState Capture(Light l)
    {
        return new LightState { Type = l.type, Intensity = l.intensity, Range = l.range, SpotAngle = l.spotAngle, Color = l.color, Shadows = l.shadows };
    }

    public void ApplyTo(Light l)
    {
        // The Unity null check also catches a light destroyed after its state was captured, so the
        // undo step does nothing.
        if (l == null)
        {
            return;
        }

        l.type = Type;
        l.intensity = Intensity;
        l.range = Range;
        l.spotAngle = SpotAngle;
        l.color = Color;
        l.shadows = Shadows;
    }
}
