using System.Collections.Generic;
using UnityEngine;

// Splits one imported model into gallery "units" without fragmenting assets the user did not
// intend to split. Order of precedence:
//   1. Explicit markers (SubModelResolver) — explicit intent, always honoured.
//   2. Multiple top-level renderable scenes of ONE file — each scene becomes a unit. This is the
//      safe default for assets like .gltf unit collections whose MODELS aren't tagged Renderer.
//   3. Otherwise a single unit (the whole asset), even if Renderers are scattered under it
//      (e.g. FBX skinned-mesh children). We never auto-split by sibling Renderer-holding groups,
//      because that fragmented FBX assets into meaningless units.
public static class ModelUnitSplitter
{
    public enum Source { Single, Markers, Scenes }

    public class Result
    {
        public Source Source;
        public readonly List<Unit> Units = new List<Unit>();
        /// <summary>
        /// A null wrapper gives a Result with no units, which is neither single nor multiple.
        /// </summary>
        public bool IsMultiple => Units.Count > 1;
    }

    public class Unit
    {
        public GameObject Root;
        public string Name;
    }

    public static Result Resolve(GameObject wrapper, IReadOnlyList<GameObject> sceneRoots = null)
    {
        var result = new Result { Source = Source.Single };
        if (wrapper == null)
            return result;

        // Markers take precedence even when several scenes are passed in.
        var markerUnits = SubModelResolver.Resolve(wrapper);
        if (markerUnits.Count > 0)
        {
            result.Source = Source.Markers;
            foreach (var u in markerUnits)
                result.Units.Add(new Unit { Root = u.Root, Name = u.Name });
            return result;
        }

        var scenes = RenderableScenes(sceneRoots);
        // A single renderable scene is not used as a unit. The result falls through to the whole
        // wrapper as the one unit.
        if (scenes.Count > 1)
        {
            result.Source = Source.Scenes;
            foreach (var s in scenes)
                result.Units.Add(new Unit { Root = s, Name = string.IsNullOrWhiteSpace(s.name) ? null : s.name.Trim() });
            return result;
        }

        // Default: one unit = the whole asset. Renderers that are scattered under it stay parts of
        // that one model (they are NOT promoted to separate units).
        result.Units.Add(
            new Unit
            {
                Root = wrapper,
                Name = string.IsNullOrWhiteSpace(wrapper.name) ? null : wrapper.name.Trim()
            });
        return result;
    }

    // Every mounted scene that actually contains renderable geometry, as distinct top-level roots.
    private static List<GameObject> RenderableScenes(IReadOnlyList<GameObject> sceneRoots)
    {
        var list = new List<GameObject>();
        if (sceneRoots == null)
            return list;
        foreach (var r in sceneRoots)
        {
            // Nulls and duplicate roots are dropped. Roots with no Renderer anywhere beneath them
            // are skipped, and inactive children count because of the true argument.
            if (r == null || list.Contains(r)) continue;
            if (r.GetComponentInChildren<Renderer>(true) == null) continue;
            list.Add(r);
        }

        // Discard any scene that is genuinely NESTED inside another returned scene (pure hierarchy
        // containment). Unity can mount a GLTFast instantiator root and its model under one
        // GameObject, which would otherwise count as two separate "units" for one model. Scenes
        // merged together in the same Unity scene are siblings (neither is an ancestor of the
        // other), so this keeps .GLTF collections splitting correctly.
        var result = new List<GameObject>();
        foreach (var s in list)
        {
            var nested = false;
            // Ancestors are checked against the full list, not against result. A root inside
            // another root is therefore dropped even when that outer root is itself nested.
            for (var p = s.transform.parent; p != null; p = p.parent)
            {
                // An ancestor that is itself a returned scene root => `s` sits inside another
                // model's hierarchy => nested. Stop at the first hit.
                if (list.Contains(p.gameObject)) { nested = true; break; }
            }

            if (!nested)
                result.Add(s);
        }

        return result;
    }
}
