using UnityEngine;

/// <summary>
/// A row in the editor scene (Scene → Hierarchy). Subclasses provide the
/// object kind, e.g. <see cref="GroupObject"/> for groups.
/// </summary>
public abstract class SceneObject
{
    public string Id;
    public GameObject Root;          // null for "new" rows not yet instantiated
    public string DisplayName;
    public bool Hidden;

    public abstract SceneObjectKind Kind { get; }

    // The single place hidden state meets the GameObject.
    public void SetHidden(bool hidden)
    {
        Hidden = hidden;
        // activeSelf equal to hidden means the GameObject is out of step, and only then is
        // SetActive called.
        if (Root != null && Root.activeSelf == hidden)
        {
            Root.SetActive(!hidden); // hidden rows are inactive in the editor
        }
    }
}
