/*
 * Builds environment cubemaps, either from a horizontal strip image or from procedural two-colour
 * sky gradients. Both builders fill the six faces in the order of the shared Faces array.
 * BuildPreset picks a gradient pair by index from the two preset colour tables.
 */
using UnityEngine;

/// <summary>Builds a six-sided cubemap from the panorama: a single horizontal strip laid out +X,-X,+Y,-Y,+Z,-Z at square faces.</summary>
public static class CubemapBuilder
{
    /// <summary>
    /// Strip slot f fills Faces[f], so the strip must be laid out in this order; Gradient walks the
    /// same order.
    /// </summary>
    private static readonly CubemapFace[] Faces = new CubemapFace[] { CubemapFace.PositiveX, CubemapFace.NegativeX, CubemapFace.PositiveY, CubemapFace.NegativeY, CubemapFace.PositiveZ, CubemapFace.NegativeZ };

    /// <summary>Generates a cubemap sampled from a horizontal strip.</summary>
    public static Cubemap FromHorizontalStrip(Texture2D strip)
    {
        if (strip == null)
        {
            return null;
        }

        // Faces are square and the strip holds six side by side. For example, a 1536x256 strip
        // gives 256, while a 1200x300 strip gives 200 and reads only its bottom 200 rows.
        int faceSize = Mathf.Min(strip.height, strip.width / 6);
        // A strip narrower than six pixels gives a face size of zero and no cubemap.
        if (faceSize < 1)
        {
            return null;
        }

        Cubemap cm = new Cubemap(faceSize, TextureFormat.RGBA32, false) { name = "SkyboxCubemap" };
        for (int f = 0; f < 6; f++)
        {
            Color[] src = strip.GetPixels(f * faceSize, 0, faceSize, faceSize);
            Color[] px = new Color[src.Length];
            for (int y = 0; y < faceSize; y++)
            {
                // GetPixels returns rows bottom-up, so row y is copied to row faceSize-1-y, which
                // flips each face vertically before SetPixels.
                System.Array.Copy(src, y * faceSize, px, (faceSize - 1 - y) * faceSize, faceSize);
            }

            cm.SetPixels(px, Faces[f]);
        }

        cm.Apply();
        return cm;
    }

    // Built-in procedural presets (no external asset): the two-color gradients plus a flat colour one.
    private static readonly Color[] PresetTop = new Color[] { new Color(0.35f, 0.55f, 0.9f), new Color(0.9f, 0.5f, 0.3f), new Color(0.02f, 0.03f, 0.08f), Color.white };

    /// <summary>
    /// Must have the same length as PresetTop, because BuildPreset bounds-checks only PresetTop
    /// before indexing both. The last pair is white on white, which Gradient turns into a uniform
    /// white cubemap.
    /// </summary>
    private static readonly Color[] PresetBottom = new Color[] { new Color(0.85f, 0.9f, 1f), new Color(0.2f, 0.2f, 0.4f), new Color(0.08f, 0.08f, 0.16f), Color.white };

    /// <summary>Index of the flat-color preset (the last one).</summary>
    public static int FlatPresetIndex
    {
        get
        {
            return PresetTop.Length - 1;
        }
    }

    /// <summary>Number of built-in presets.</summary>
    public static int PresetCount
    {
        get
        {
            return PresetTop.Length;
        }
    }

    /// <summary>Builds a preset cubemap by index.</summary>
    public static Cubemap BuildPreset(int index)
    {
        // Out-of-range indices give null rather than throwing; valid indices run from 0 to
        // PresetCount-1.
        if (index < 0 || index >= PresetTop.Length)
        {
            return null;
        }

        return Gradient(PresetTop[index], PresetBottom[index]);
    }

    /// <summary>Env cubemap from a vertical sky gradient: higher directions sample top, lower sample bottom.</summary>
    public static Cubemap Gradient(Color top, Color bottom, int face = 64)
    {
        Cubemap cm = new Cubemap(face, TextureFormat.RGBA32, false) { name = "PresetCubemap" };
        for (int f = 0; f < 6; f++)
        {
            Color[] px = new Color[face * face];
            for (int y = 0; y < face; y++)
            {
                // Pixel centres map into -1..1. For example, with face 64, row 0 gives v = -0.984.
                float v = ((y + 0.5f) / face) * 2f - 1f; // -1..1 across the face rows
                for (int x = 0; x < face; x++)
                {
                    float u = ((x + 0.5f) / face) * 2f - 1f;
                    Vector3 d;
                    // Each pixel becomes a direction through its cube face. On the four side faces
                    // y is -v, so row 0 points upward.
                    switch (Faces[f])
                    {
                        case CubemapFace.PositiveX:
                            d = new Vector3(1f, -v, -u);
                            break;
                        case CubemapFace.NegativeX:
                            d = new Vector3(-1f, -v, u);
                            break;
                        case CubemapFace.PositiveY:
                            d = new Vector3(u, 1f, v);
                            break;
                        case CubemapFace.NegativeY:
                            d = new Vector3(u, -1f, -v);
                            break;
                        case CubemapFace.PositiveZ:
                            d = new Vector3(u, -v, 1f);
                            break;
                        default:
                            d = new Vector3(-u, -v, -1f);
                            break;
                    }

                    // Only the height of the direction matters. The centre of +Y gives t = 1 (pure
                    // top colour), and the centre of any side face gives t = 0.5, an even mix.
                    float t = d.normalized.y * 0.5f + 0.5f; // 0 bottom .. 1 top
                    px[y * face + x] = Color.Lerp(bottom, top, t);
                }
            }

            cm.SetPixels(px, Faces[f]);
        }

        cm.Apply();
        return cm;
    }
}
