// Kind of a prefab definition node, stored as int; 0 (unset) is a plain group node.
public enum PrefabNodeKind { Group = 0, Primitive = 1, Model = 2, Light = 3 }
