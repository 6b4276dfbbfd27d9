/*
 * Writes scene look settings into a URP VolumeProfile and into Unity's global fog settings. The
 * two Apply overloads fill the same set of post-processing effects from different sources: a live
 * SceneSettings object or a serialized SceneSerializer.PostDto. Each effect is fetched from the
 * profile, or added if missing, and every parameter it writes is forced to override. A master flag
 * gates all effects, so an effect is active only when both the master flag and its own flag are
 * true. Fog lives in RenderSettings, outside the profile; the SceneSettings path applies it
 * itself, while the DTO path needs a separate ApplyFog(EnvironmentDto) call.
 */
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;

/// <summary>
/// Holds no state of its own. Every call writes straight into the given profile and RenderSettings,
/// so the most recent call decides the result.
/// </summary>
public static class PostFxApplier
{
    /// <summary>
    /// Changes the profile in place, so every volume that shares this profile asset sees the
    /// change. A null profile or null settings returns before anything is written, including fog.
    /// </summary>
    public static void Apply(VolumeProfile profile, SceneSettings s)
    {
        if (profile == null || s == null) return;
        // Master switch. When it is false, every effect below is turned off, but its parameter
        // values are still written, so turning it back on restores them without another pass.
        bool on = s.PostEnabled;

        // TryGet finds an existing Bloom override, and Add(true) creates one if none exists. The
        // explicit overrideState lines below matter for components that already existed with some
        // parameters not overridden. Such a parameter would not take effect and would keep the
        // value from other volumes or the default.
        if (!profile.TryGet<Bloom>(out var Bl)) { Bl = profile.Add<Bloom>(true); }
        Bl.active = on && s.BloomEnabled;
        Bl.intensity.overrideState = true; Bl.intensity.value = s.BloomIntensity;
        Bl.threshold.overrideState = true; Bl.threshold.value = s.BloomThreshold;
        Bl.scatter.overrideState = true; Bl.scatter.value = s.BloomScatter;
        Bl.tint.overrideState = true; Bl.tint.value = s.BloomTint;
        Bl.clamp.overrideState = true; Bl.clamp.value = s.BloomClamp;
        Bl.dirtIntensity.overrideState = true; Bl.dirtIntensity.value = s.BloomDirtIntensity;
        Bl.dirtTexture.overrideState = true; Bl.dirtTexture.value = s.BloomDirtTexture;

        // Each block below repeats the Bloom pattern: fetch or add, set active from the master and
        // effect flags, then override and set each parameter.
        if (!profile.TryGet<WhiteBalance>(out var Wb)) { Wb = profile.Add<WhiteBalance>(true); }
        Wb.active = on && s.WhiteBalanceEnabled;
        Wb.temperature.overrideState = true; Wb.temperature.value = s.WhiteBalanceTemperature;
        Wb.tint.overrideState = true; Wb.tint.value = s.WhiteBalanceTint;

        if (!profile.TryGet<ColorAdjustments>(out var Ca)) { Ca = profile.Add<ColorAdjustments>(true); }
        Ca.active = on && s.ColorAdjustmentsEnabled;
        Ca.postExposure.overrideState = true; Ca.postExposure.value = s.ColorPostExposure;
        Ca.contrast.overrideState = true; Ca.contrast.value = s.ColorContrast;
        Ca.saturation.overrideState = true; Ca.saturation.value = s.ColorSaturation;
        Ca.hueShift.overrideState = true; Ca.hueShift.value = s.ColorHueShift;
        Ca.colorFilter.overrideState = true;
        // RGB is scaled by the intensity, while alpha passes through unscaled. For example, a
        // filter of (1, 0.5, 0.2, 1) with intensity 0.5 gives (0.5, 0.25, 0.1, 1). An intensity of
        // 0 gives black, which multiplies the image to black while the effect is active instead of
        // disabling the filter.
        Ca.colorFilter.value = new Color(s.ColorFilter.r * s.ColorFilterIntensity, s.ColorFilter.g * s.ColorFilterIntensity, s.ColorFilter.b * s.ColorFilterIntensity, s.ColorFilter.a);

        if (!profile.TryGet<Tonemapping>(out var Tm)) { Tm = profile.Add<Tonemapping>(true); }
        Tm.active = on && s.TonemappingEnabled;
        Tm.mode.overrideState = true;
        // Integer code mapping: 2 gives ACES and 1 gives Neutral. 0 or any other value, such as 3
        // or -1, gives None.
        Tm.mode.value = s.TonemapMode == 2 ? TonemappingMode.ACES
            : (s.TonemapMode == 1 ? TonemappingMode.Neutral : TonemappingMode.None);

        if (!profile.TryGet<Vignette>(out var Vg)) { Vg = profile.Add<Vignette>(true); }
        Vg.active = on && s.VignetteEnabled;
        Vg.color.overrideState = true; Vg.color.value = s.VignetteColor;
        Vg.intensity.overrideState = true; Vg.intensity.value = s.VignetteIntensity;
        Vg.smoothness.overrideState = true; Vg.smoothness.value = s.VignetteSmoothness;
        Vg.rounded.overrideState = true; Vg.rounded.value = s.VignetteRounded;

        if (!profile.TryGet<DepthOfField>(out var Dof)) { Dof = profile.Add<DepthOfField>(true); }
        Dof.active = on && s.DofEnabled;
        Dof.mode.overrideState = true;
        // Only 1 selects Bokeh; every other value falls back to Gaussian. The Gaussian range and
        // the Bokeh focus and lens values are written every time, so the values for the unused
        // mode stay current as well.
        Dof.mode.value = s.DofMode == 1 ? DepthOfFieldMode.Bokeh : DepthOfFieldMode.Gaussian;
        Dof.gaussianStart.overrideState = true; Dof.gaussianStart.value = s.DofGaussStart;
        Dof.gaussianEnd.overrideState = true; Dof.gaussianEnd.value = s.DofGaussEnd;
        Dof.gaussianMaxRadius.overrideState = true; Dof.gaussianMaxRadius.value = s.DofGaussMaxRadius;
        Dof.focusDistance.overrideState = true; Dof.focusDistance.value = s.DofFocusDistance;
        Dof.focalLength.overrideState = true; Dof.focalLength.value = s.DofFocalLength;
        Dof.aperture.overrideState = true; Dof.aperture.value = s.DofAperture;

        if (!profile.TryGet<FilmGrain>(out var Fg)) { Fg = profile.Add<FilmGrain>(true); }
        Fg.active = on && s.GrainEnabled;
        // The value is clamped to 0..9 before the cast, so an out-of-range integer still lands on
        // an enum value in that range. For example, 12 becomes 9 and -3 becomes 0.
        Fg.type.overrideState = true; Fg.type.value = (FilmGrainLookup)Mathf.Clamp(s.GrainType, 0, 9);
        Fg.intensity.overrideState = true; Fg.intensity.value = s.GrainIntensity;
        Fg.response.overrideState = true; Fg.response.value = s.GrainResponse;

        if (!profile.TryGet<ChromaticAberration>(out var Ab)) { Ab = profile.Add<ChromaticAberration>(true); }
        Ab.active = on && s.ChromAbEnabled;
        Ab.intensity.overrideState = true; Ab.intensity.value = s.ChromAbIntensity;

        if (!profile.TryGet<LensDistortion>(out var Ld)) { Ld = profile.Add<LensDistortion>(true); }
        Ld.active = on && s.LensDistortionEnabled;
        Ld.intensity.overrideState = true; Ld.intensity.value = s.LensDistortionIntensity;
        Ld.scale.overrideState = true; Ld.scale.value = s.LensDistortionScale;

        if (!profile.TryGet<MotionBlur>(out var Mb)) { Mb = profile.Add<MotionBlur>(true); }
        Mb.active = on && s.MotionBlurEnabled;
        Mb.intensity.overrideState = true; Mb.intensity.value = s.MotionBlurIntensity;
        Mb.clamp.overrideState = true; Mb.clamp.value = s.MotionBlurClamp;

        if (!profile.TryGet<PaniniProjection>(out var Pp)) { Pp = profile.Add<PaniniProjection>(true); }
        Pp.active = on && s.PaniniEnabled;
        Pp.distance.overrideState = true; Pp.distance.value = s.PaniniDistance;
        Pp.cropToFit.overrideState = true; Pp.cropToFit.value = s.PaniniCrop;

        if (!profile.TryGet<SplitToning>(out var Sp)) { Sp = profile.Add<SplitToning>(true); }
        Sp.active = on && s.SplitToningEnabled;
        Sp.shadows.overrideState = true; Sp.shadows.value = s.SplitShadows;
        Sp.highlights.overrideState = true; Sp.highlights.value = s.SplitHighlights;
        Sp.balance.overrideState = true; Sp.balance.value = s.SplitBalance;

        if (!profile.TryGet<ShadowsMidtonesHighlights>(out var Smh)) { Smh = profile.Add<ShadowsMidtonesHighlights>(true); }
        Smh.active = on && s.SmhEnabled;
        Smh.shadows.overrideState = true;
        // The settings color supplies RGB, and the separate weight goes into w; the color's own
        // alpha is dropped. For example, shadows of (0.9, 1, 1.1) with weight -0.2 become (0.9, 1,
        // 1.1, -0.2).
        Smh.shadows.value = new Vector4(s.SmhShadows.r, s.SmhShadows.g, s.SmhShadows.b, s.SmhShadowsWeight);
        Smh.midtones.overrideState = true;
        Smh.midtones.value = new Vector4(s.SmhMidtones.r, s.SmhMidtones.g, s.SmhMidtones.b, s.SmhMidtonesWeight);
        Smh.highlights.overrideState = true;
        Smh.highlights.value = new Vector4(s.SmhHighlights.r, s.SmhHighlights.g, s.SmhHighlights.b, s.SmhHighlightsWeight);

        if (!profile.TryGet<LiftGammaGain>(out var Lgg)) { Lgg = profile.Add<LiftGammaGain>(true); }
        Lgg.active = on && s.LggEnabled;
        Lgg.lift.overrideState = true;
        // Same packing as the shadows, midtones and highlights block: RGB comes from the color and
        // w from the separate weight.
        Lgg.lift.value = new Vector4(s.LggLift.r, s.LggLift.g, s.LggLift.b, s.LggLiftWeight);
        Lgg.gamma.overrideState = true;
        Lgg.gamma.value = new Vector4(s.LggGamma.r, s.LggGamma.g, s.LggGamma.b, s.LggGammaWeight);
        Lgg.gain.overrideState = true;
        Lgg.gain.value = new Vector4(s.LggGain.r, s.LggGain.g, s.LggGain.b, s.LggGainWeight);

        if (!profile.TryGet<ChannelMixer>(out var Cm)) { Cm = profile.Add<ChannelMixer>(true); }
        Cm.active = on && s.MixerEnabled;
        // Each field says how much of one input channel flows into one output channel; redOutRedIn
        // is input red into output red. Values are passed through with no clamping here.
        Cm.redOutRedIn.overrideState = true; Cm.redOutRedIn.value = s.MixRedR;
        Cm.redOutGreenIn.overrideState = true; Cm.redOutGreenIn.value = s.MixRedG;
        Cm.redOutBlueIn.overrideState = true; Cm.redOutBlueIn.value = s.MixRedB;
        Cm.greenOutRedIn.overrideState = true; Cm.greenOutRedIn.value = s.MixGreenR;
        Cm.greenOutGreenIn.overrideState = true; Cm.greenOutGreenIn.value = s.MixGreenG;
        Cm.greenOutBlueIn.overrideState = true; Cm.greenOutBlueIn.value = s.MixGreenB;
        Cm.blueOutRedIn.overrideState = true; Cm.blueOutRedIn.value = s.MixBlueR;
        Cm.blueOutGreenIn.overrideState = true; Cm.blueOutGreenIn.value = s.MixBlueG;
        Cm.blueOutBlueIn.overrideState = true; Cm.blueOutBlueIn.value = s.MixBlueB;

        // Fog is written only after the null check on the profile has passed, so a null profile
        // skips fog too. Fog also ignores the master post-processing flag and follows only its own
        // flag.
        ApplyFog(s);
    }

    /// <summary>
    /// Writes the global RenderSettings, so the result affects the active scene rather than any
    /// volume profile. A null settings object leaves fog unchanged.
    /// </summary>
    public static void ApplyFog(SceneSettings s)
    {
        if (s == null) return;
        RenderSettings.fog = s.FogEnabled;
        // Integer mapping: 0 gives Linear and 2 gives ExponentialSquared. 1 or any other value
        // gives Exponential. Start and end distances matter only for Linear, and density only for
        // the exponential modes, but all are written so a later mode change keeps them.
        RenderSettings.fogMode = s.FogMode == 0 ? FogMode.Linear
            : (s.FogMode == 2 ? FogMode.ExponentialSquared : FogMode.Exponential);
        RenderSettings.fogColor = s.FogColor;
        RenderSettings.fogDensity = s.FogDensity;
        RenderSettings.fogStartDistance = s.FogStart;
        RenderSettings.fogEndDistance = s.FogEnd;
    }

    /// <summary>
    /// Mirrors the SceneSettings overload for the serialized PostDto form, where colors are stored
    /// as separate float components. Unlike that overload, it does not apply fog and does not set
    /// Bloom's dirt texture, so both keep whatever was already set.
    /// </summary>
    public static void Apply(VolumeProfile profile, SceneSerializer.PostDto p)
    {
        if (profile == null || p == null) return;
        bool on = p.on;

        if (!profile.TryGet<Bloom>(out var Bl)) { Bl = profile.Add<Bloom>(true); }
        Bl.active = on && p.bloom;
        Bl.intensity.overrideState = true; Bl.intensity.value = p.bloomInt;
        Bl.threshold.overrideState = true; Bl.threshold.value = p.bloomThr;
        Bl.scatter.overrideState = true; Bl.scatter.value = p.bloomScatter;
        // new Color(r, g, b) sets alpha to 1, so colors rebuilt from the DTO are always opaque.
        Bl.tint.overrideState = true; Bl.tint.value = new Color(p.btR, p.btG, p.btB);
        Bl.clamp.overrideState = true; Bl.clamp.value = p.bloomClamp;
        Bl.dirtIntensity.overrideState = true; Bl.dirtIntensity.value = p.bloomDirt;

        if (!profile.TryGet<WhiteBalance>(out var Wb)) { Wb = profile.Add<WhiteBalance>(true); }
        Wb.active = on && p.wb;
        Wb.temperature.overrideState = true; Wb.temperature.value = p.wbTemp;
        Wb.tint.overrideState = true; Wb.tint.value = p.wbTint;

        if (!profile.TryGet<ColorAdjustments>(out var Ca)) { Ca = profile.Add<ColorAdjustments>(true); }
        Ca.active = on && p.color;
        Ca.postExposure.overrideState = true; Ca.postExposure.value = p.exposure;
        Ca.contrast.overrideState = true; Ca.contrast.value = p.contrast;
        Ca.saturation.overrideState = true; Ca.saturation.value = p.saturation;
        Ca.hueShift.overrideState = true; Ca.hueShift.value = p.hue;
        Ca.colorFilter.overrideState = true;
        // Uses the same intensity scaling as the SceneSettings overload, but alpha is fixed at 1
        // because only RGB is stored.
        Ca.colorFilter.value = new Color(p.cfR * p.colorFilterIntensity, p.cfG * p.colorFilterIntensity, p.cfB * p.colorFilterIntensity);

        if (!profile.TryGet<Tonemapping>(out var Tm)) { Tm = profile.Add<Tonemapping>(true); }
        Tm.active = on && p.tonemap;
        Tm.mode.overrideState = true;
        Tm.mode.value = p.tonemapMode == 2 ? TonemappingMode.ACES
            : (p.tonemapMode == 1 ? TonemappingMode.Neutral : TonemappingMode.None);

        if (!profile.TryGet<Vignette>(out var Vg)) { Vg = profile.Add<Vignette>(true); }
        Vg.active = on && p.vig;
        Vg.color.overrideState = true; Vg.color.value = new Color(p.viR, p.viG, p.viB);
        Vg.intensity.overrideState = true; Vg.intensity.value = p.vInt;
        Vg.smoothness.overrideState = true; Vg.smoothness.value = p.vSmooth;
        Vg.rounded.overrideState = true; Vg.rounded.value = p.vRounded;

        if (!profile.TryGet<DepthOfField>(out var Dof)) { Dof = profile.Add<DepthOfField>(true); }
        Dof.active = on && p.dof;
        Dof.mode.overrideState = true;
        Dof.mode.value = p.dofMode == 1 ? DepthOfFieldMode.Bokeh : DepthOfFieldMode.Gaussian;
        Dof.gaussianStart.overrideState = true; Dof.gaussianStart.value = p.dofGS;
        Dof.gaussianEnd.overrideState = true; Dof.gaussianEnd.value = p.dofGE;
        Dof.gaussianMaxRadius.overrideState = true; Dof.gaussianMaxRadius.value = p.dofGR;
        Dof.focusDistance.overrideState = true; Dof.focusDistance.value = p.dofFD;
        Dof.focalLength.overrideState = true; Dof.focalLength.value = p.dofFL;
        Dof.aperture.overrideState = true; Dof.aperture.value = p.dofAp;

        if (!profile.TryGet<FilmGrain>(out var Fg)) { Fg = profile.Add<FilmGrain>(true); }
        Fg.active = on && p.grain;
        // Same 0..9 clamp as the SceneSettings path; for example, a saved 15 becomes 9.
        Fg.type.overrideState = true; Fg.type.value = (FilmGrainLookup)Mathf.Clamp(p.grainType, 0, 9);
        Fg.intensity.overrideState = true; Fg.intensity.value = p.grainInt;
        Fg.response.overrideState = true; Fg.response.value = p.grainResp;

        if (!profile.TryGet<ChromaticAberration>(out var Ab)) { Ab = profile.Add<ChromaticAberration>(true); }
        Ab.active = on && p.cab;
        Ab.intensity.overrideState = true; Ab.intensity.value = p.cabInt;

        if (!profile.TryGet<LensDistortion>(out var Ld)) { Ld = profile.Add<LensDistortion>(true); }
        Ld.active = on && p.lens;
        Ld.intensity.overrideState = true; Ld.intensity.value = p.lensInt;
        Ld.scale.overrideState = true; Ld.scale.value = p.lensScale;

        if (!profile.TryGet<MotionBlur>(out var Mb)) { Mb = profile.Add<MotionBlur>(true); }
        Mb.active = on && p.mblur;
        Mb.intensity.overrideState = true; Mb.intensity.value = p.mbInt;
        Mb.clamp.overrideState = true; Mb.clamp.value = p.mbClamp;

        if (!profile.TryGet<PaniniProjection>(out var Pp)) { Pp = profile.Add<PaniniProjection>(true); }
        Pp.active = on && p.panini;
        Pp.distance.overrideState = true; Pp.distance.value = p.panDist;
        Pp.cropToFit.overrideState = true; Pp.cropToFit.value = p.panCrop;

        if (!profile.TryGet<SplitToning>(out var Sp)) { Sp = profile.Add<SplitToning>(true); }
        Sp.active = on && p.split;
        // Split-toning colors are rebuilt from separate float fields, with alpha 1.
        Sp.shadows.overrideState = true; Sp.shadows.value = new Color(p.ssR, p.ssG, p.ssB);
        Sp.highlights.overrideState = true; Sp.highlights.value = new Color(p.shR, p.shG, p.shB);
        Sp.balance.overrideState = true; Sp.balance.value = p.splitBal;

        if (!profile.TryGet<ShadowsMidtonesHighlights>(out var Smh)) { Smh = profile.Add<ShadowsMidtonesHighlights>(true); }
        Smh.active = on && p.smh;
        Smh.shadows.overrideState = true;
        // The fourth float of each group is the weight and goes into w, matching the Vector4
        // layout the SceneSettings path builds.
        Smh.shadows.value = new Vector4(p.smhSR, p.smhSG, p.smhSB, p.smhSW);
        Smh.midtones.overrideState = true;
        Smh.midtones.value = new Vector4(p.smhMR, p.smhMG, p.smhMB, p.smhMW);
        Smh.highlights.overrideState = true;
        Smh.highlights.value = new Vector4(p.smhHR, p.smhHG, p.smhHB, p.smhHW);

        if (!profile.TryGet<LiftGammaGain>(out var Lgg)) { Lgg = profile.Add<LiftGammaGain>(true); }
        Lgg.active = on && p.lgg;
        // Lift, gamma and gain follow the same layout: three color floats, then the weight in w.
        Lgg.lift.overrideState = true; Lgg.lift.value = new Vector4(p.liftR, p.liftG, p.liftB, p.liftW);
        Lgg.gamma.overrideState = true; Lgg.gamma.value = new Vector4(p.gamR, p.gamG, p.gamB, p.gamW);
        Lgg.gain.overrideState = true; Lgg.gain.value = new Vector4(p.gainR, p.gainG, p.gainB, p.gainW);

        if (!profile.TryGet<ChannelMixer>(out var Cm)) { Cm = profile.Add<ChannelMixer>(true); }
        Cm.active = on && p.mixer;
        Cm.redOutRedIn.overrideState = true; Cm.redOutRedIn.value = p.mixRR;
        Cm.redOutGreenIn.overrideState = true; Cm.redOutGreenIn.value = p.mixRG;
        Cm.redOutBlueIn.overrideState = true; Cm.redOutBlueIn.value = p.mixRB;
        Cm.greenOutRedIn.overrideState = true; Cm.greenOutRedIn.value = p.mixGR;
        Cm.greenOutGreenIn.overrideState = true; Cm.greenOutGreenIn.value = p.mixGG;
        Cm.greenOutBlueIn.overrideState = true; Cm.greenOutBlueIn.value = p.mixGB;
        Cm.blueOutRedIn.overrideState = true; Cm.blueOutRedIn.value = p.mixBR;
        Cm.blueOutGreenIn.overrideState = true; Cm.blueOutGreenIn.value = p.mixBG;
        Cm.blueOutBlueIn.overrideState = true; Cm.blueOutBlueIn.value = p.mixBB;
    }

    /// <summary>
    /// Fog counterpart for the DTO path; call it alongside Apply(profile, PostDto), which leaves
    /// fog untouched. A null environment returns without changing fog.
    /// </summary>
    public static void ApplyFog(SceneSerializer.EnvironmentDto env)
    {
        if (env == null) return;
        RenderSettings.fog = env.fog;
        RenderSettings.fogMode = env.fogMode == 0 ? FogMode.Linear
            : (env.fogMode == 2 ? FogMode.ExponentialSquared : FogMode.Exponential);
        // Built from three floats, so the fog color's alpha is always 1 here.
        RenderSettings.fogColor = new Color(env.fogR, env.fogG, env.fogB);
        RenderSettings.fogDensity = env.fogDen;
        RenderSettings.fogStartDistance = env.fogStart;
        RenderSettings.fogEndDistance = env.fogEnd;
    }
}
