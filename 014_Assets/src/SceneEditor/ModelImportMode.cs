/// <summary>How an imported model joins the scene: Default replaces (single-model shells), Add keeps the rest, ReplaceActive swaps the targeted one.</summary>
public enum ModelImportMode { Default = 0, Add, ReplaceActive }
