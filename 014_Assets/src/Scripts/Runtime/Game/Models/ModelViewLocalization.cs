using System;
using UnityEngine.Localization.Settings;

/// <summary>
/// Model-view UI localization bridge. Uses direct LocalizedStringDatabase.GetLocalizedString
/// lookups. Fallback strings are always supplied so the UI still
/// reads correctly when a key is missing from the MainLocalization table.
/// </summary>
public static class ModelViewLocalization
{
    public const string Table = "MainLocalization";

    // Keys.
    public const string ModelFallback = "model_view.model";
    public const string TabInfo = "model_view.tab.info";
    public const string RenderModeDefault = "model_view.render_mode.default";
    public const string RenderModeAlbedo = "model_view.render_mode.albedo";
    public const string RenderModeNormals = "model_view.render_mode.normals";
    public const string RenderModeGreyscale = "model_view.render_mode.greyscale";
    public const string RenderModeWireframe = "model_view.render_mode.wireframe";
    public const string DoubleSidedOn = "model_view.material.double_sided_on";
    public const string DoubleSidedOff = "model_view.material.double_sided_off";
    public const string AlphaCutoutOn = "model_view.material.alpha_cutout_on";
    public const string AlphaCutoutOff = "model_view.material.alpha_cutout_off";
    public const string AnimationPlay = "model_view.animation.play";
    public const string AnimationPause = "model_view.animation.pause";
    public const string AnimationReplayOn = "model_view.animation.replay_on";
    public const string AnimationReplayOff = "model_view.animation.replay_off";
    public const string SkyboxFallbackFormat = "model_view.skybox_fallback_format";
    public const string ClipFallbackFormat = "model_view.clip_fallback_format";
    public const string InfoDisplayName = "model_view.info.display_name";
    public const string InfoFileExtension = "model_view.info.file_extension";
    public const string InfoMeshCount = "model_view.info.mesh_count";
    public const string InfoVertexCount = "model_view.info.vertex_count";
    public const string InfoTriangleCount = "model_view.info.triangle_count";
    public const string InfoSubmeshCount = "model_view.info.submesh_count";
    public const string InfoMaterialSlotCount = "model_view.info.material_slot_count";
    public const string InfoUniqueMaterialCount = "model_view.info.unique_material_count";
    public const string InfoUniqueTextureCount = "model_view.info.unique_texture_count";
    public const string InfoBounds = "model_view.info.bounds";
    public const string InfoAnimationClipCount = "model_view.info.animation_clip_count";
    public const string InfoUnreadableMeshes = "model_view.info.unreadable_meshes";
    public const string InfoMissingMaterials = "model_view.info.missing_materials";
    public const string InfoMissingTextures = "model_view.info.missing_textures";
    public const string InfoTextureDetails = "model_view.info.texture_details";
    public const string InfoTextureMemory = "model_view.info.texture_memory";
    public const string InfoAnimationClipNames = "model_view.info.animation_clip_names";
    public const string InfoShowDetails = "model_view.info.show_details";
    public const string InfoHideDetails = "model_view.info.hide_details";
    public const string InfoNoModel = "model_view.info.no_model";
    public const string InfoUnavailable = "model_view.info.unavailable";
    public const string InfoUnnamed = "model_view.info.unnamed";

    // Stock message when a key is absent from a table. A real translation could in principle
    // start with that phrase, but the phrase is only emitted on a miss, so treat it as one.
    private const string MissingPrefix = "No translation found for";

    /// <summary>
    /// Blank values also count as misses, so an empty translation shows the fallback.
    /// </summary>
    private static bool IsMiss(string value)
    {
        return string.IsNullOrWhiteSpace(value) || value.StartsWith(MissingPrefix, StringComparison.Ordinal);
    }

    /// <summary>Looks up <paramref name="key"/> in the MainLocalization table, falling back on miss.</summary>
    public static string Get(string key, string fallback)
    {
        // A blank key skips the lookup. Null fallbacks become empty strings, so Get never returns
        // null.
        if (string.IsNullOrWhiteSpace(key))
            return fallback ?? string.Empty;

        // Any exception from the lookup yields the fallback instead of breaking the UI.
        try
        {
            var value = LocalizationSettings.StringDatabase.GetLocalizedString(Table, key);
            return IsMiss(value) ? (fallback ?? string.Empty) : value;
        }
        catch
        {
            return fallback ?? string.Empty;
        }
    }

    /// <summary>Formats a translated template with <paramref name="args"/>, falling back to a local template on miss.</summary>
    public static string Format(string key, string fallbackFormat, params object[] args)
    {
        if (!string.IsNullOrWhiteSpace(key))
        {
            try
            {
                // The args go to the table entry, so a translated template formats itself. A miss
                // or an exception falls through to the local template with the same args.
                var template = LocalizationSettings.StringDatabase.GetLocalizedString(Table, key, args);
                if (!IsMiss(template))
                    return template;
            }
            catch
            {
                // fall through to the local fallback
            }
        }

        try
        {
            // Example: fallbackFormat "Clip {0}" with args { 3 } gives "Clip 3".
            return string.Format(fallbackFormat, args);
        }
        catch (FormatException)
        {
            // A template that does not fit its args, such as "{1}" with one arg, is returned
            // unformatted with its placeholders.
            return fallbackFormat ?? string.Empty;
        }
    }
}
