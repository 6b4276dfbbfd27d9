using UnityEngine;

/// <summary>
/// Clipboard for one transform's world position, world rotation and local scale.
/// </summary>
public static class TransformClipboard
{
    public static bool Has;
    public static Vector3 Position;
    public static Quaternion Rotation;
    public static Vector3 Scale;

    public static void Set(Transform t)
    {
        // A null transform leaves both the previous contents and Has unchanged.
        if (t == null) return;
        Has = true;
        Position = t.position;
        Rotation = t.rotation;
        Scale = t.localScale;
    }
}
