/// <summary>Shape of an editor collider; the values are the inspector dropdown's indices and the saved int.</summary>
public enum ColliderKind { Box = 0, Sphere = 1, Capsule = 2, Mesh = 3 }
