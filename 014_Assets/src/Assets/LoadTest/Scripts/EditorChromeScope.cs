/*
 * Turns off editor-only objects for the time of an export and lists exactly what it turned off.
 * Hide searches the scene for active instances of six helper component types. For light-direction
 * gizmos and collider wireframes it disables a named child; for the other four types it disables
 * the component's own object. Each object passes through Add, which records only objects it
 * actually switched off. The list Hide returns must be handed to Restore afterwards, because it is
 * the only record of what to switch back on.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Hides editor-only scene chrome for the lifetime of a single export so an exported
/// model never carries helpers/gizmos/overlays. Returns exactly what it hid so the
/// caller can restore it via <see cref="Restore"/>.
/// </summary>
public static class EditorChromeScope
{
    public static List<GameObject> Hide()
    {
        var hidden = new List<GameObject>();

        foreach (var h in Object.FindObjectsByType<HelperIcon>(FindObjectsInactive.Exclude,
                                                              FindObjectsSortMode.None))
            Add(hidden, h != null ? h.gameObject : null);

        // Only the named child of a light gizmo or wireframe is hidden, so the component's own
        // object stays active. A missing child yields null, which Add ignores.
        foreach (var l in Object.FindObjectsByType<LightDirectionGizmo>(FindObjectsInactive.Exclude,
                                                                        FindObjectsSortMode.None))
            Add(hidden, l != null && l.transform.Find("__LightAim") != null
                            ? l.transform.Find("__LightAim").gameObject : null);

        foreach (var w in Object.FindObjectsByType<ColliderWireframe>(FindObjectsInactive.Exclude,
                                                                     FindObjectsSortMode.None))
            Add(hidden, w != null && w.transform.Find("__Wire") != null
                            ? w.transform.Find("__Wire").gameObject : null);

        foreach (var o in Object.FindObjectsByType<OutlineHull>(FindObjectsInactive.Exclude,
                                                              FindObjectsSortMode.None))
            Add(hidden, o != null ? o.gameObject : null);

        foreach (var g in Object.FindObjectsByType<TransformGizmo>(FindObjectsInactive.Exclude,
                                                                  FindObjectsSortMode.None))
            Add(hidden, g != null ? g.gameObject : null);

        foreach (var gc in Object.FindObjectsByType<GridController>(FindObjectsInactive.Exclude,
                                                                    FindObjectsSortMode.None))
            Add(hidden, gc != null ? gc.gameObject : null);

        return hidden;
    }

    public static void Restore(List<GameObject> hidden)
    {
        // A null list is accepted and does nothing.
        if (hidden == null) return;
        // Entries destroyed since Hide compare equal to null under Unity's object equality and are
        // skipped.
        for (int i = 0; i < hidden.Count; i++)
            if (hidden[i] != null) hidden[i].SetActive(true);
    }

    private static void Add(List<GameObject> list, GameObject go)
    {
        // Skipping objects that are already inactive keeps them out of the list, so Restore never
        // turns on anything that was off before Hide. It also drops a second hit on the same
        // object, such as one that carries two of the searched components.
        if (go == null || !go.activeSelf) return;
        go.SetActive(false);
        list.Add(go);
    }
}
