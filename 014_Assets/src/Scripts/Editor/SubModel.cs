using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Sub-model marker contract:
/// - `SubModel` is a per-model marker component attached to import wrapper GameObjects.
/// - `SubModelResolver.Resolve` sorts by `Index`, with `Order` and scan order as deterministic tie-breakers.
/// - `FallbackNameKey` chooses `Model {0}` when Fallback/Label/name are all empty.
/// - `Index` is the persisted step key.
/// </summary>
public class SubModel : MonoBehaviour
{
    /// <summary>Persisted step number (1 if unset).</summary>
    public int Index = 1;
    public string Label = "";
    /// <summary>Runtime-only fallback name (never serialized into component data).</summary>
    [NonSerialized] public string Fallback;
    /// <summary>Transient sort tie-breaker for deterministic placement; not persisted and not Inspector-editable.</summary>
    [NonSerialized] public int Order = int.MaxValue;
}

/// <summary>
/// One sub-model per imported tagged object/group, ordered by a user `Index` stored on
/// its in-scene SubModel marker.
/// </summary>
public static class SubModelResolver
{
    public const string FallbackNameKey = "model_view.submodel_fallback_format";

    public class Unit
    {
        public GameObject Root;   // the tagged object/group's GameObject (whole subtree)
        public string Name;
        public int Index;         // user-assigned step (persisted)
    }

    /// <summary>
    /// Lifecycle: scan all SubModel markers under wrapper, filter self/non-rendering/nested-tag cases,
    /// sort by Index asc + Order tie-break (then scan order), then emit linear units.
    /// </summary>
    public static List<Unit> Resolve(GameObject wrapper)
    {
        var units = new List<Unit>();
        if (wrapper == null) return units;
        // Includes inactive children. The array position is the scan order used as the last
        // tie-breaker.
        var found = wrapper.GetComponentsInChildren<SubModel>(true);
        var candidates = new List<(SubModel sm, int order)>();
        for (int i = 0; i < found.Length; i++)
        {
            var sm = found[i];
            // A marker on the wrapper itself never becomes a unit.
            if (sm == null || sm.gameObject == wrapper) continue;
            if (HasTaggedAncestor(sm.transform, wrapper.transform)) continue;
            // Markers whose subtree has no renderer, inactive ones included, are dropped.
            if (sm.GetComponentInChildren<Renderer>(true) == null) continue;
            candidates.Add((sm, i));
        }
        // List.Sort is not stable, so the scan index is the final key that makes equal entries
        // deterministic.
        candidates.Sort((a, b) =>
        {
            // An Index below 1 sorts as 1, so 0 and 1 tie.
            int ai = Mathf.Max(a.sm.Index, 1);
            int bi = Mathf.Max(b.sm.Index, 1);
            int by = ai.CompareTo(bi);
            if (by != 0) return by;
            by = a.sm.Order.CompareTo(b.sm.Order);
            return by != 0 ? by : a.order.CompareTo(b.order);
        });
        for (int i = 0; i < candidates.Count; i++)
        {
            var sm = candidates[i].sm;
            units.Add(new Unit
            {
                Root = sm.gameObject,
                Index = Mathf.Max(sm.Index, 1),
                Name = NameOf(sm, i + 1)
            });
        }
        return units;
    }

    /// <summary>
    /// Guard so nested tags never create double units for the same subtree.
    /// If both parent and child are tagged, the child tag is ignored.
    /// </summary>
    static bool HasTaggedAncestor(Transform t, Transform stop)
    {
        // The walk stops at the wrapper, so the wrapper's own marker never counts as an ancestor.
        for (Transform cur = t.parent; cur != null && cur != stop; cur = cur.parent)
            if (cur.GetComponent<SubModel>() != null) return true;
        return false;
    }

    static string NameOf(SubModel sm, int position)
    {
        // Label and Fallback are trimmed, but the object name is used as it stands.
        if (!string.IsNullOrWhiteSpace(sm.Label)) return sm.Label.Trim();
        if (!string.IsNullOrWhiteSpace(sm.Fallback)) return sm.Fallback.Trim();
        if (!string.IsNullOrWhiteSpace(sm.gameObject.name)) return sm.gameObject.name;
        return ModelViewLocalization.Format(FallbackNameKey, "Model {0}", position);
    }
}
