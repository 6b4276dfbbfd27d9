/*
 * Destroys every child of a transform, walking indices from last to first.
 */
using UnityEngine;

public static class Extensions
{
    public static void DestroyChildren(this Transform target)
    {
        for (var i = target.childCount - 1; i >= 0; i--)
            Object.Destroy(target.GetChild(i).gameObject);
    }
}
