using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Preview image for catalog models. Renders the model (all of its meshes, across any
/// group) with an isolated solid-color camera framed on the combined bounds, reads back
/// synchronously and encodes a JPG. Returns null if there is nothing to render.
/// </summary>
public static class ThumbnailCapture
{
    public static byte[] CaptureJpg(IList<GameObject> roots, int size, int quality)
    {
        if (roots == null || roots.Count == 0) return null;
        bool any = false; Bounds b = default;
        for (int i = 0; i < roots.Count; i++)
        {
            if (roots[i] == null) continue;
            var rs = roots[i].GetComponentsInChildren<Renderer>(true);
            for (int k = 0; k < rs.Length; k++)
            {
                // Disabled renderers are left out of the framing bounds.
                if (rs[k] == null || !rs[k].enabled) continue;
                // Outline helper meshes must not change the model framing.
                if (rs[k].GetComponent<OutlineHull>() != null) continue;
                if (!any) { b = rs[k].bounds; any = true; } else b.Encapsulate(rs[k].bounds);
            }
        }
        if (!any) return null;
        // Size is clamped to 64..2048 pixels.
        size = Mathf.Clamp(size, 64, 2048);

        var go = new GameObject("__ThumbCam");
        Texture2D tex = null;
        try
        {
            var cam = go.AddComponent<Camera>();
            cam.clearFlags = CameraClearFlags.SolidColor;
            cam.backgroundColor = new Color(0.12f, 0.12f, 0.14f, 1f);
            cam.fieldOfView = 40f;
            cam.cullingMask = LayersOf(roots); // only the roots' layer(s)

            // The minimum radius of 0.01 keeps the camera distance nonzero for empty bounds.
            float radius = Mathf.Max(0.01f, b.extents.magnitude);
            // Fits the bounding sphere in the vertical FOV with a 10% margin. For example, radius
            // 1 at 40° gives 1/sin(20°)·1.1 ≈ 3.22.
            float dist = radius / Mathf.Sin(Mathf.Deg2Rad * cam.fieldOfView * 0.5f) * 1.1f;
            Vector3 viewDirection = new Vector3(0.5f, 0.35f, 1f).normalized;
            cam.transform.position = b.center + viewDirection * dist;
            cam.transform.LookAt(b.center);
            // The near plane sits one diameter inside the distance, and never below 0.001.
            cam.nearClipPlane = Mathf.Max(0.001f, dist - radius * 2f);
            cam.farClipPlane = dist + radius * 4f;

            var rt = RenderTexture.GetTemporary(size, size, 24);
            cam.targetTexture = rt;
            cam.Render();

            var previousActive = RenderTexture.active;
            RenderTexture.active = rt;
            tex = new Texture2D(size, size, TextureFormat.RGB24, false);
            tex.ReadPixels(new Rect(0, 0, size, size), 0, 0);
            tex.Apply();
            RenderTexture.active = previousActive;
            cam.targetTexture = null;
            RenderTexture.ReleaseTemporary(rt);
            // Quality is clamped to 1..100 before encoding.
            return tex.EncodeToJPG(Mathf.Clamp(quality, 1, 100));
        }
        finally
        {
            // The texture and camera are destroyed even if rendering throws. The encoded bytes are
            // already copied out.
            if (tex != null) Object.DestroyImmediate(tex);
            Object.DestroyImmediate(go);
        }
    }

    /// <summary>Union of the layers of the root objects; everything if none.</summary>
    static int LayersOf(IList<GameObject> roots)
    {
        int mask = 0;
        for (int i = 0; i < roots.Count; i++)
            if (roots[i] != null) mask |= 1 << roots[i].layer;
        // Falls back to -1, meaning every layer, when no root is non-null.
        return mask != 0 ? mask : -1;
    }
}
