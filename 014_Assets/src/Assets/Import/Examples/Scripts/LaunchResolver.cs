using System;

/// <summary>
/// Layered resolution of launch-time tuning:
///   project config/preset defaults  →  platform override  →  explicit launch payload (wins).
///
/// LaunchTuning carries the tunable fields shared by ProjectLaunchCommand (file/config source)
/// and ModelOpenRequest (deep-link/JS source) so the same resolution code applies to both.
/// </summary>
public static class LaunchResolver
{
    /// <summary>projectDefaults → platform → explicit launch (rightmost wins).</summary>
    /// <param name="presetDefaults">preset default the app bakes in</param>
    /// <param name="platform">a platform override entry; pass Empty when none applies</param>
    /// <param name="explicitLaunch">the explicit launch payload (URL/control dictionary) — always wins</param>
    public static LaunchTuning ResolveTuning(LaunchTuning presetDefaults, LaunchTuning platform, LaunchTuning explicitLaunch)
    {
        // Platform layers over the preset first, then the explicit launch layers over that result,
        // so explicit beats platform and platform beats preset. A null at any level counts as
        // Empty.
        LaunchTuning baseResolved = (platform ?? LaunchTuning.Empty).LayerOver(presetDefaults ?? LaunchTuning.Empty);
        return (explicitLaunch ?? LaunchTuning.Empty).LayerOver(baseResolved);
    }

    /// <summary>
    /// Platform override layer. Currently returns an empty (pass-through) layer.
    /// </summary>
    public static LaunchTuning PlatformOverrides()
    {
        // A fresh Empty leaves every field unset, so ResolveTuning's result equals preset layered
        // under explicit.
        return LaunchTuning.Empty;
    }
}

/// <summary>Tunable launch fields shared by file/config and URL/control sources. Null = unspecified.</summary>
[Serializable]
public class LaunchTuning
{
    public ModelViewerLaunchQuality Quality;
    public ModelViewerCameraMode CameraMode;
    public bool? AutoRotate;
    public float? AutoRotateSpeed;
    public ModelViewerBackgroundMode Background;
    public string BackgroundColor;
    public float? BackgroundIntensity;
    public string LightColor;
    public float? LightIntensity;

    /// <summary>
    /// Each call builds a new instance, so a caller that mutates it never affects other users of
    /// Empty.
    /// </summary>
    public static LaunchTuning Empty { get { return new LaunchTuning(); } }

    public static LaunchTuning FromCommand(ProjectLaunchCommand c)
    {
        return new LaunchTuning
        {
            Quality = c.Quality,
            CameraMode = c.CameraMode,
            AutoRotate = c.AutoRotate,
            AutoRotateSpeed = c.AutoRotateSpeed,
            Background = c.Background,
            BackgroundColor = c.BackgroundColor,
            BackgroundIntensity = c.BackgroundIntensity,
            LightColor = c.LightColor,
            LightIntensity = c.LightIntensity,
        };
    }

    public static LaunchTuning FromRequest(ModelOpenRequest r)
    {
        return new LaunchTuning
        {
            Quality = r.Quality,
            CameraMode = r.CameraMode,
            AutoRotate = r.AutoRotate,
            AutoRotateSpeed = r.AutoRotateSpeed,
            Background = r.Background,
            BackgroundColor = r.BackgroundColor,
            BackgroundIntensity = r.BackgroundIntensity,
            LightColor = r.LightColor,
            LightIntensity = r.LightIntensity,
        };
    }

    /// <summary>
    /// Writes every resolved tuning field onto a ModelOpenRequest.
    /// </summary>
    public void ApplyTo(ModelOpenRequest r)
    {
        // Every field is copied, including nulls, so an unset field here clears any value already
        // on the request.
        if (r == null) return;
        r.Quality = Quality;
        r.CameraMode = CameraMode;
        r.AutoRotate = AutoRotate;
        r.AutoRotateSpeed = AutoRotateSpeed;
        r.Background = Background;
        r.BackgroundColor = BackgroundColor;
        r.BackgroundIntensity = BackgroundIntensity;
        r.LightColor = LightColor;
        r.LightIntensity = LightIntensity;
    }

    /// <summary>
    /// Overlays <paramref name="baseline"/> UNDER this: fields unset here fall back to the
    /// baseline. Enum (non-nullable) fields fall back only when left at their default value.
    /// </summary>
    public LaunchTuning LayerOver(LaunchTuning baseline)
    {
        // A null baseline still returns a copy rather than this, so the result never aliases the
        // caller's instance.
        if (baseline == null) return Clone();

        LaunchTuning merged = new LaunchTuning();
        // Enums cannot express "unset". An explicit choice equal to the enum's zero value
        // therefore looks unset and falls through to the baseline.
        merged.Quality = Quality != default(ModelViewerLaunchQuality) ? Quality : baseline.Quality;
        merged.CameraMode = CameraMode != default(ModelViewerCameraMode) ? CameraMode : baseline.CameraMode;
        // Only null falls through. An explicit false or 0 wins: AutoRotate false over a baseline
        // of true stays false.
        merged.AutoRotate = AutoRotate ?? baseline.AutoRotate;
        merged.AutoRotateSpeed = AutoRotateSpeed ?? baseline.AutoRotateSpeed;
        merged.Background = Background != default(ModelViewerBackgroundMode) ? Background : baseline.Background;
        // Null, empty and whitespace-only colours all count as unset, so "  " over "#fff" yields
        // "#fff".
        merged.BackgroundColor = !string.IsNullOrWhiteSpace(BackgroundColor) ? BackgroundColor : baseline.BackgroundColor;
        merged.BackgroundIntensity = BackgroundIntensity ?? baseline.BackgroundIntensity;
        merged.LightColor = !string.IsNullOrWhiteSpace(LightColor) ? LightColor : baseline.LightColor;
        merged.LightIntensity = LightIntensity ?? baseline.LightIntensity;
        return merged;
    }

    public LaunchTuning Clone()
    {
        return new LaunchTuning
        {
            Quality = Quality,
            CameraMode = CameraMode,
            AutoRotate = AutoRotate,
            AutoRotateSpeed = AutoRotateSpeed,
            Background = Background,
            BackgroundColor = BackgroundColor,
            BackgroundIntensity = BackgroundIntensity,
            LightColor = LightColor,
            LightIntensity = LightIntensity,
        };
    }
}
