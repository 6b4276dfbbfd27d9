using System;
using System.Collections.Generic;
using Unity.Entities;
using Unity.Entities.Graphics;
using UnityEngine;

/// <summary>
/// Hides models by forcing their renderers off instead of unloading them. Parked models are
/// tracked by their root GameObject.
/// </summary>
public static class ModelParking
{
    /// <summary>
    /// Roots stay in this static set until unparked or forgotten. Destroyed ones are only pruned in
    /// ExposeAll.
    /// </summary>
    static readonly HashSet<GameObject> Parked = new HashSet<GameObject>();

    public static bool IsParked(GameObject root)
    {
        return root != null && Parked.Contains(root);
    }

    public static void Park(GameObject root, bool park)
    {
        if (root == null) return;
        if (park) Parked.Add(root);
        else Parked.Remove(root);
        // Unparking a root that was never parked still clears forceRenderingOff on all its
        // renderers.
        SetRenderingOff(root, park);
    }

    public static void Forget(GameObject root)
    {
        // Removes tracking only; the renderers keep their current state.
        if (root != null) Parked.Remove(root);
    }

    /// While held, every parked model is visible; models still parked are hidden again on dispose.
    public static IDisposable ExposeAll()
    {
        List<GameObject> shown = new List<GameObject>();
        Parked.RemoveWhere(g => g == null);
        // Only the roots shown here are re-hidden on dispose. Roots unparked meanwhile stay
        // visible.
        foreach (GameObject g in Parked) { SetRenderingOff(g, false); shown.Add(g); }
        return new Scope(shown);
    }

    private sealed class Scope : IDisposable
    {
        List<GameObject> _shown;
        public Scope(List<GameObject> shown) { _shown = shown; }

        public void Dispose()
        {
            if (_shown == null) return;
            for (int i = 0; i < _shown.Count; i++)
                if (_shown[i] != null && Parked.Contains(_shown[i])) SetRenderingOff(_shown[i], true);
            // Clearing the list makes a second Dispose do nothing.
            _shown = null;
        }
    }

    private static void SetRenderingOff(GameObject root, bool off)
    {
        // Inactive children are included, so they stay hidden when activated later.
        Renderer[] renderers = root.GetComponentsInChildren<Renderer>(true);
        for (int i = 0; i < renderers.Length; i++)
            if (renderers[i] != null)
                renderers[i].forceRenderingOff = off;
    }
}
