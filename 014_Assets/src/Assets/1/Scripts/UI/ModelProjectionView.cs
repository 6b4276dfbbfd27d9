/// <summary>Axis views of the viewer camera: looking from the named side of the model.</summary>
public enum ModelProjectionView { PositiveX, NegativeX, PositiveY, NegativeY, PositiveZ, NegativeZ }
