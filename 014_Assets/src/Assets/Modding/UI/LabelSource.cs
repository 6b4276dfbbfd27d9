/// <summary>What a use label is anchored to: the model's geometry bounds (0) or its colliders (1).</summary>
public enum LabelSource { Geometry = 0, Collider = 1 }
