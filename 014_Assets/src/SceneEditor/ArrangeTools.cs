using System.Collections.Generic;
using UnityEngine;

/// <summary>Arrange helpers of the editor: world bounds of an object, snap to ground, keyboard nudge (each one undo step).</summary>
public static class ArrangeTools
{
    /// <summary>World bounds of every visible renderer under <paramref name="go"/> (selection outlines excluded).</summary>
    public static bool TryGetBounds(GameObject go, out Bounds bounds)
    {
        bounds = default;
        if (go == null) return false;
        bool any = false;
        foreach (Renderer r in go.GetComponentsInChildren<Renderer>())
        {
            if (r == null || !r.enabled || r.GetComponent<OutlineHull>() != null) continue;
            if (!any) { bounds = r.bounds; any = true; }
            else bounds.Encapsulate(r.bounds);
        }
        return any;
    }

    /// <summary>Drops each selected object so its lowest point rests on y = 0. Returns how many moved.</summary>
    public static int SnapToGround(RuntimeModelIo editor)
    {
        var moved = new List<Transform>();
        var before = new List<Vector3>();
        foreach (GameObject go in editor.Selection.Selected)
        {
            if (go == null || !TryGetBounds(go, out Bounds b) || Mathf.Abs(b.min.y) < 1e-4f) continue;
            moved.Add(go.transform);
            before.Add(go.transform.position);
            go.transform.position -= new Vector3(0f, b.min.y, 0f);
        }
        Record(editor, moved, before);
        return moved.Count;
    }

    /// <summary>Moves the selection by <paramref name="delta"/> (world units).</summary>
    public static void Nudge(RuntimeModelIo editor, Vector3 delta)
    {
        var moved = new List<Transform>();
        var before = new List<Vector3>();
        foreach (GameObject go in editor.Selection.Selected)
        {
            if (go == null) continue;
            moved.Add(go.transform);
            before.Add(go.transform.position);
            go.transform.position += delta;
        }
        Record(editor, moved, before);
    }

    private static void Record(RuntimeModelIo editor, List<Transform> moved, List<Vector3> before)
    {
        if (moved.Count == 0) return;
        var rot = new Quaternion[moved.Count];
        var scale = new Vector3[moved.Count];
        for (int i = 0; i < moved.Count; i++) { rot[i] = moved[i].rotation; scale[i] = moved[i].localScale; }
        editor.Undo.Record(new TransformCommand(moved.ToArray(), before.ToArray(), rot, scale));
    }
}
