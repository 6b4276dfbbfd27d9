using UnityEngine;

public enum SceneObjectKind { Model, Light, Prefab, Group }

/// <summary>A group folder in the hierarchy: an empty root its members are parented under.</summary>
public class GroupObject : SceneObject
{
    public override SceneObjectKind Kind => SceneObjectKind.Group;

    public GroupObject(string id, string displayName, GameObject root)
    {
        Id = id;
        DisplayName = displayName;
        Root = root;
    }
}
