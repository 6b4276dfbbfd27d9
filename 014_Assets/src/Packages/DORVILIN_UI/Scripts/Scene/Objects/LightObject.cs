using UnityEngine;

// A light in the scene. `IsAutoNamed` is true for a floating "Light N" (cycling its type cycles its
// NAME as well) until the player renames it. After that, cycling its type leaves the name alone.
public class LightObject : SceneObject
{
    public override SceneObjectKind Kind => SceneObjectKind.Light;
    public bool IsAutoNamed = true;

    public LightObject(string id, GameObject root)
    {
        Id = id;
        Root = root;
        // A null root falls back to the name "Light".
        DisplayName = root != null ? root.name : "Light";
    }

    /// <summary>
    /// This is null when Root is missing or has no Light component.
    /// </summary>
    public Light Light => Root != null ? Root.GetComponent<Light>() : null;
}
