using System;

/// <summary>Which scene objects a custom component may be attached to.</summary>
[Flags]
public enum AuthoringTargets { Model = 1, Prefab = 2, Group = 4 }

/// <summary>The family (and add-menu column) a custom component belongs to.</summary>
public enum AuthoringChannel { Click, Hover, Structure }
