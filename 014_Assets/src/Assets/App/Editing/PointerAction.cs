// What a primary press in the viewport does (PointerArbiter.Resolve).
public enum PointerAction { None, BeginGizmoDrag, Select }
