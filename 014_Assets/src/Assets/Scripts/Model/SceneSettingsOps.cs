using UnityEngine;

// Facade for the SceneSettings subsystem: reset to defaults, the
// Volume + fog apply path, the grid rebuild and the skybox overrides,
// including the sky tint policy.
public static class SceneSettingsOps
{
    // Skybox shaders that double the tint get it halved; 0.5 neutralizes that doubling.
    private const float SkyTintNeutral = 0.5f;

    public static void ResetAll(SceneSettings s)
    {
        if (s == null) return;
        // Values are reset before the light defaults and ApplyAll, so the apply step pushes the
        // fresh defaults.
        s.ResetToDefaults();
        var mec = EditorServices.Get<ModelEnvironmentController>();
        if (mec != null) mec.ApplyLightDefaults();
        ApplyAll(s);
    }

    // Post-processing goes through PostFxApplier, fog alongside it.
    // Grid/skybox keep their own toggles.
    public static void ApplyAll(SceneSettings s)
    {
        if (s == null) return;
        var vol = EditorServices.Get<UnityEngine.Rendering.Volume>();
        // Post-processing is skipped when there is no Volume or profile, but fog is still applied.
        if (vol != null && vol.sharedProfile != null) PostFxApplier.Apply(vol.sharedProfile, s);
        PostFxApplier.ApplyFog(s);

        var grid = EditorServices.Get<GridController>();
        if (grid != null) grid.Build(s.GridEnabled, s.GridSize, s.GridCellSize, s.GridColor);

        // Skybox = current RenderSettings + the control overrides below.
        var sky = RenderSettings.skybox;
        if (sky != null)
        {
            // A negative PresetIndex leaves the skybox's current _Tex untouched.
            if (s.PresetIndex >= 0 && sky.HasProperty("_Tex"))
            {
                var cube = CubemapBuilder.BuildPreset(s.PresetIndex);
                if (cube != null) sky.SetTexture("_Tex", cube);
            }
            if (sky.HasProperty("_Exposure")) sky.SetFloat("_Exposure", s.Exposure);
            if (sky.HasProperty("_Rotation")) sky.SetFloat("_Rotation", s.Rotation);
            // Tint goes through the explicit multiplier policy.
            ApplySkyTint(sky, s.Tint);
        }
        RenderSettings.ambientIntensity = s.Ambient;
        // Refreshes the environment lighting after the skybox and ambient changes above.
        DynamicGI.UpdateEnvironment();
    }

    // The tint multiplier policy: non-procedural "Skybox/" shaders show
    // the tint doubled, so it is halved there; other shaders get it as-is.
    public static void ApplySkyTint(Material sky, Color tint)
    {
        if (sky == null || !sky.HasProperty("_Tint")) return;
        float mul = DoublesTint(sky) ? SkyTintNeutral : 1f;
        // For example, a tint of (0.2, 0.4, 0.6) on "Skybox/Cubemap" becomes (0.1, 0.2, 0.3).
        // Alpha is never scaled.
        sky.SetColor("_Tint", new Color(tint.r * mul, tint.g * mul, tint.b * mul, tint.a));
    }

    private static bool DoublesTint(Material sky)
    {
        string name = sky.shader != null ? sky.shader.name : null;
        // The match is case-insensitive. "Skybox/Cubemap" halves the tint, while
        // "Skybox/Procedural" and non-Skybox shaders don't.
        return !string.IsNullOrEmpty(name)
            && name.StartsWith("Skybox/", System.StringComparison.OrdinalIgnoreCase)
            && name.IndexOf("Procedural", System.StringComparison.OrdinalIgnoreCase) < 0;
    }
}
