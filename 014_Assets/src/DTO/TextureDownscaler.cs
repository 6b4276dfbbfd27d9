/*
 * Apply walks every renderer under the roots, skipping outline hulls. Each material texture slot
 * whose larger side exceeds maxSize gets a GPU-resampled copy, and the swap and the new texture
 * are recorded in a DownscaleSession. Each oversized source is resampled once and its copy is
 * shared by every slot that uses it. The shared materials stay modified until the caller calls
 * Restore, which puts the originals back and destroys the copies.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Texture downscaling for very large imports. Temporarily swaps oversized
/// 2D textures in the entry's materials with capped copies (linear for data maps, sRGB
/// for color maps), then restores the originals when the load session ends — nothing is
/// written to disk or saved into the project.
/// </summary>
public static class TextureDownscaler
{
    /// <summary>Downscales oversized textures under the given roots; returns a session (empty if nothing qualified).</summary>
    public static DownscaleSession Apply(IList<GameObject> roots, int maxSize)
    {
        var session = new DownscaleSession();
        // Null roots or a non-positive maxSize return an empty session, and its Restore then has
        // nothing to undo.
        if (roots == null || maxSize <= 0) return session;
        // Keyed by source texture, so Created holds each copy once while Swaps holds one record
        // per material slot.
        var done = new Dictionary<Texture, Texture2D>();
        for (int i = 0; i < roots.Count; i++)
        {
            var root = roots[i];
            if (root == null) continue;
            foreach (var rend in root.GetComponentsInChildren<Renderer>(true))
            {
                if (rend == null || rend.GetComponent<OutlineHull>() != null) continue;
                foreach (var mat in rend.sharedMaterials)
                {
                    if (mat == null) continue;
                    foreach (string prop in mat.GetTexturePropertyNames())
                    {
                        // Only Texture2D slots qualify, and a texture exactly maxSize wide is kept
                        // as it is.
                        var tex = mat.GetTexture(prop) as Texture2D;
                        if (tex == null || Mathf.Max(tex.width, tex.height) <= maxSize) continue;
                        if (!done.TryGetValue(tex, out var cap))
                        {
                            // The color space comes from the property name under which the texture
                            // is first met, and later slots reuse that same copy.
                            cap = Downscale(tex, maxSize, IsLinear(prop));
                            done[tex] = cap;
                            session.Created.Add(cap);
                        }
                        session.Swaps.Add(new DownscaleSession.Swap { Material = mat, Property = prop, Original = tex });
                        mat.SetTexture(prop, cap);
                    }
                }
            }
        }
        return session;
    }

    static bool IsLinear(string prop)
    {
        if (string.IsNullOrEmpty(prop)) return false;
        // This is a case-insensitive substring test: "_BumpMap" or "_MetallicGlossMap" count as
        // linear, while "_MainTex" stays sRGB.
        return prop.IndexOf("Bump", System.StringComparison.OrdinalIgnoreCase) >= 0
            || prop.IndexOf("Normal", System.StringComparison.OrdinalIgnoreCase) >= 0
            || prop.IndexOf("Metallic", System.StringComparison.OrdinalIgnoreCase) >= 0
            || prop.IndexOf("Rough", System.StringComparison.OrdinalIgnoreCase) >= 0
            || prop.IndexOf("Occlusion", System.StringComparison.OrdinalIgnoreCase) >= 0
            || prop.IndexOf("Mask", System.StringComparison.OrdinalIgnoreCase) >= 0
            || prop.IndexOf("Spec", System.StringComparison.OrdinalIgnoreCase) >= 0
            || prop.IndexOf("Height", System.StringComparison.OrdinalIgnoreCase) >= 0;
    }

    static Texture2D Downscale(Texture2D src, int maxSize, bool linear)
    {
        int w = src.width, h = src.height;
        // The aspect ratio is kept. For example, 4096x2048 with maxSize 1024 gives s = 0.25 and a
        // 1024x512 copy. Very thin textures are clamped to at least 1 pixel.
        float s = (float)maxSize / Mathf.Max(w, h);
        int dw = Mathf.Max(1, Mathf.RoundToInt(w * s));
        int dh = Mathf.Max(1, Mathf.RoundToInt(h * s));
        var rtRw = linear ? RenderTextureReadWrite.Linear : RenderTextureReadWrite.sRGB;
        var rt = RenderTexture.GetTemporary(dw, dh, 0, RenderTextureFormat.ARGB32, rtRw);
        Graphics.Blit(src, rt);
        // ReadPixels reads from the active render target, so rt is made active and the previous
        // target is restored afterwards.
        var prev = RenderTexture.active;
        RenderTexture.active = rt;
        var result = new Texture2D(dw, dh, TextureFormat.RGBA32, false, linear);
        result.ReadPixels(new Rect(0, 0, dw, dh), 0, 0);
        // The texture is created without mipmaps, and passing false twice uploads it while keeping
        // its pixel data readable.
        result.Apply(false, false);
        RenderTexture.active = prev;
        RenderTexture.ReleaseTemporary(rt);
        result.name = src.name + "_ds" + dw;
        return result;
    }
}

/// <summary>Record of one session's temporary texture swaps; Restore() puts the originals back.</summary>
public class DownscaleSession
{
    public struct Swap { public Material Material; public string Property; public Texture Original; }
    public readonly List<Swap> Swaps = new List<Swap>();
    public readonly List<Texture2D> Created = new List<Texture2D>();
    public int Count { get { return Created.Count; } }

    public void Restore()
    {
        for (int i = 0; i < Swaps.Count; i++)
        {
            var s = Swaps[i];
            // Materials destroyed since Apply are skipped.
            if (s.Material != null) s.Material.SetTexture(s.Property, s.Original);
        }
        // Copies are destroyed only after the originals are back, so no restored material is left
        // pointing at a destroyed texture.
        for (int i = 0; i < Created.Count; i++) if (Created[i] != null) Object.Destroy(Created[i]);
        Swaps.Clear();
        Created.Clear();
    }
}
