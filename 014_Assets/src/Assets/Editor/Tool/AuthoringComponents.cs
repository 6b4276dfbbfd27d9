using System;
using System.Linq;
using UnityEngine;

/// <summary>
/// The custom-component registry of the unified component inspector — one row per attachable behaviour
/// ("+ Add custom component"). Each kind routes itself to the section that already exists (no duplicate logic):
/// the panels it opts into are shown only under its section, so adding/removing an interaction visibly swaps
/// the inspector content.
/// </summary>
public static class AuthoringComponents
{
    /// <summary>One attachable component. <see cref="Id"/> is stable (matches the Section suffix); <see cref="Type"/> is
    /// the behaviour; <see cref="Channel"/> says which command stack records its add/remove; <see cref="LabelKey"/> is
    /// the shared i18n key for both the add menu and the section caption.</summary>
    public class Kind
    {
        public string Id;
        public Type Type;
        /// <summary>
        /// This default leaves out Group, so only kinds that list Group explicitly (here
        /// "submodel") can attach to a group.
        /// </summary>
        public AuthoringTargets Targets = AuthoringTargets.Model | AuthoringTargets.Prefab;
        public AuthoringChannel Channel;
        public string LabelKey;
        public string LabelFallback;
    }

    /// <summary>Every custom component, in add-menu order — grouped by family. Click has the three types (plain,
    /// state cycle, sequence, + colliders for its hitboxes); Hover has the UseLabel; SubModel is structural.</summary>
    public static readonly Kind[] All = {
        new Kind { Id = "click",    Type = typeof(ClickAction),         Channel = AuthoringChannel.Click,     LabelKey = "model_editor.section.interaction", LabelFallback = "Interaction" },
        new Kind { Id = "states",   Type = typeof(StateCycler),         Channel = AuthoringChannel.Click,     LabelKey = "model_editor.section.states",      LabelFallback = "States" },
        new Kind { Id = "sequence", Type = typeof(InteractionSequence), Channel = AuthoringChannel.Click,     LabelKey = "model_editor.section.sequence",    LabelFallback = "Sequence" },
        new Kind { Id = "collider", Type = typeof(EditorColliderSet),   Channel = AuthoringChannel.Click,     LabelKey = "model_editor.section.colliders",   LabelFallback = "Colliders" },
        new Kind { Id = "uselabel",  Type = typeof(UseLabel),    Channel = AuthoringChannel.Hover,     LabelKey = "model_editor.section.use_label",  LabelFallback = "Use Label" },
        new Kind { Id = "submodel", Type = typeof(SubModel),     Channel = AuthoringChannel.Structure, LabelKey = "model_editor.section.submodel",  LabelFallback = "Sub-model",
                   Targets = AuthoringTargets.Model | AuthoringTargets.Group },
    };
    public static AuthoringTargets TargetOf(SceneObject obj)
    {
        // GroupObject is tested before PrefabEntry, and anything that is neither counts as a Model
        // target.
        if (obj is GroupObject) return AuthoringTargets.Group;
        if (obj is PrefabEntry) return AuthoringTargets.Prefab;
        return AuthoringTargets.Model;
    }

    public static bool Allows(Kind k, SceneObject obj)
    {
        // A null kind is refused. For example, "submodel" (Model | Group) on a PrefabEntry gives
        // 0, so it is not allowed.
        return k != null && (k.Targets & TargetOf(obj)) != 0;
    }
    /// <summary>Lookup by stable id; null when unknown.</summary>
    public static Kind ById(string id) { for (int i = 0; i < All.Length; i++) if (All[i].Id == id) return All[i]; return null; }

    /// <summary>True when the kind's behaviour currently exists on the object.</summary>
    public static bool Has(GameObject go, Kind k) { return go != null && k != null && go.GetComponent(k.Type) != null; }

    /// <summary>Attaches the kind's default behaviour (and, for the hover label, its child text) and records the
    /// appropriate add/remove command. Returns the component so the caller can open its section and select the add
    /// row; the existing one if it is already there; null if the object or kind is missing. NOT recorded when
    /// <paramref name="editor"/> is null.</summary>
    public static Component Add(RuntimeModelIo editor, GameObject go, Kind k)
    {
        if (go == null || k == null) return null;
        // Adding is idempotent. A second Add returns the present component and records no second
        // undo entry.
        var existing = go.GetComponent(k.Type);
        if (existing != null) return existing;
        var c = go.AddComponent(k.Type);
        // Behaviours start DORMANT (enabled = false); structural parts, collider sets and use labels stay live.
        if (c is Behaviour mb && k.Channel != AuthoringChannel.Structure && k.Type != typeof(EditorColliderSet) && k.Type != typeof(UseLabel))
            mb.enabled = false;
        if (c is UseLabel ul) { ul.EnsureLabel(); ul.SetVisible(false); }   // the hint is born hidden until something causes it
        // The command is recorded only after the component exists and is initialised. With a null
        // editor the change has no undo entry.
        if (editor != null) editor.Undo.Record(new ComponentAddRemoveCommand(go, k.Id, true));
        return c;
    }

    /// <summary>Validated removal (see <see cref="Add"/> note): destroys the behaviour and the label child when applicable.</summary>
    public static void Remove(RuntimeModelIo editor, GameObject go, Kind k)
    {
        if (go == null || k == null) return;
        var existing = go.GetComponent(k.Type);
        if (existing == null) return;
        // The removal is recorded while the component still exists, before Detach destroys it.
        if (editor != null) editor.Undo.Record(new ComponentAddRemoveCommand(go, k.Id, false));
        Detach(existing);
    }

    /// <summary>Raw destruction used by Remove and the stack's apply closure (behaviour → its label child →
    /// its owned colliders). Public so the stack can apply an Add/Remove without re-registering the Add's own undo entry.</summary>
    public static void Detach(Component c)
    {
        if (c == null) return;
        // The label child goes first, while the UseLabel that knows about it still exists.
        if (c is UseLabel ul) ul.RemoveLabel();
        if (c is EditorColliderSet es)
        {
            var items = es.Items();
            for (int i = 0; i < items.Count; i++)
                if (items[i] != null) UnityEngine.Object.DestroyImmediate(items[i].gameObject);
        }
        // DestroyImmediate rather than Destroy, so a GetComponent right after this (Has, a re-Add)
        // no longer finds it in the same frame.
        UnityEngine.Object.DestroyImmediate(c);
    }
}
