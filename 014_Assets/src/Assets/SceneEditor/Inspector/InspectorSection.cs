using System.Collections.Generic;
using UnityEngine;

/// <summary>What the inspector shows: the scene (nothing selected) or the selection, Primary being the last picked.</summary>
public class InspectorContext
{
    public readonly IReadOnlyList<GameObject> Targets;
    public InspectorContext(IReadOnlyList<GameObject> targets) { Targets = targets ?? new List<GameObject>(); }
    public bool IsSelection => Targets.Count > 0;
    public bool IsScene => Targets.Count == 0;
    public GameObject Primary => Targets.Count > 0 ? Targets[Targets.Count - 1] : null;
}

/// <summary>One block of the inspector column. <see cref="InspectorPanel"/> shows it while it applies to the
/// context and binds it; a foldable section's open state is kept by name until <see cref="ClearFoldState"/>.</summary>
public abstract class InspectorSection : MonoBehaviour
{
    private static readonly Dictionary<string, bool> _fold = new Dictionary<string, bool>();
    private CollapsiblePanel _foldPanel;

    protected virtual void Awake() { _foldPanel = GetComponent<CollapsiblePanel>(); }
    protected virtual void OnDisable() { if (_foldPanel != null) _fold[name] = _foldPanel.IsExpanded; }
    public abstract bool AppliesTo(InspectorContext ctx);
    public virtual void Bind(InspectorContext ctx) { }
    public virtual void Unbind() { }

    internal void RestoreFold() { if (_foldPanel != null && _fold.TryGetValue(name, out bool open)) _foldPanel.SetExpanded(open); }
    public static void ClearFoldState() => _fold.Clear();
}
