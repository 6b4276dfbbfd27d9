using UnityEngine;

/// <summary>Snapshot of a collider marker's live collider shape and trigger flag, used to record and restore edits.</summary>
public struct ColliderSnapshot
{
    public ColliderKind Kind;
    public bool Trigger;
    public Vector3 Center, Size;
    public float Radius, Height;
    public int Direction;

    /// <summary>Read the current shape of <paramref name="m"/>'s collider (defaults when there is none).</summary>
    public static ColliderSnapshot Capture(EditorColliderMarker m)
    {
        // These values stay for any fields the live collider type doesn't have, and for a missing
        // marker or collider.
        var snap = new ColliderSnapshot { Kind = m != null ? m.Kind : default, Size = Vector3.one, Radius = 0.5f, Height = 2f, Direction = 1 };
        if (m == null || m.Col == null) return snap;
        switch (m.Col)
        {
            case BoxCollider b: snap.Center = b.center; snap.Size = b.size; break;
            case SphereCollider s: snap.Center = s.center; snap.Radius = s.radius; break;
            case CapsuleCollider c: snap.Center = c.center; snap.Radius = c.radius; snap.Height = c.height; snap.Direction = c.direction; break;
        }
        // The trigger flag is read for every collider type, including types whose shape isn't
        // captured.
        snap.Trigger = m.Col.isTrigger;
        return snap;
    }

    /// <summary>Write <paramref name="s"/> back onto <paramref name="m"/>'s collider and rebuild its wireframe.</summary>
    public static void Apply(EditorColliderMarker m, ColliderSnapshot s)
    {
        if (m == null || m.Col == null) return;
        // Only the fields of the live collider's type are written. Kind is not used here.
        switch (m.Col)
        {
            case BoxCollider b: b.center = s.Center; b.size = s.Size; break;
            case SphereCollider sph: sph.center = s.Center; sph.radius = s.Radius; break;
            case CapsuleCollider c: c.center = s.Center; c.radius = s.Radius; c.height = s.Height; c.direction = s.Direction; break;
        }
        m.Col.isTrigger = s.Trigger;
        // The wireframe is rebuilt so it matches the restored shape, for example after an undo.
        if (m.Wire != null) m.Wire.Rebuild();
    }
}
