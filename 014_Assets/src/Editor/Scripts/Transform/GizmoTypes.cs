using UnityEngine;

public enum EditorTool { Move, Rotate, Scale }

/// <summary>Gizmo handle axes; X/Y/Z are 0..2 (RotateTool iterates them by index).</summary>
public enum GizmoAxis { X = 0, Y = 1, Z = 2, XY, YZ, XZ, Center }

/// <summary>One pickable part of a gizmo rig (a collider child): the axis it drives.</summary>
public class GizmoHandle : MonoBehaviour
{
    public GizmoAxis Axis;
    [SerializeField] private Color _highlight = Color.yellow;
    private Renderer _renderer;
    private Color _base;
    public bool Highlighted { get; private set; }

    public void SetHighlighted(bool on)
    {
        if (Highlighted == on) return;
        Highlighted = on;
        if (_renderer == null && (_renderer = GetComponent<Renderer>()) != null) _base = _renderer.material.color;
        if (_renderer != null) _renderer.material.color = on ? _highlight : _base;
    }
}
