// Kind of a project library asset; stored as an int in the scene/autosave manifests.
public enum AssetKind { Model = 0, Prefab = 1, Texture = 2 }
