using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Owns the Move/Rotate/Scale gizmos: binds the active one to the editor's selection each frame
/// (W/E/R switch tools, Ctrl snaps) and shows it while something is selected.
/// </summary>
public class GizmoController : MonoBehaviour
{
    [SerializeField] private MoveTool _move;
    [SerializeField] private RotateTool _rotate;
    [SerializeField] private ScaleTool _scale;
    [SerializeField] private EditorTool _tool = EditorTool.Move;
    [SerializeField] private RuntimeModelIo _editor;
    private readonly List<Transform> _targets = new List<Transform>();

    /// <summary>Hides the gizmos while another widget (e.g. collider handles) owns the pointer.</summary>
    public bool Suppressed { get; set; }

    public TransformGizmo ActiveGizmo => Suppressed || !EditorMode.Has(EditorCaps.Gizmos) ? null : Tool(_tool);

    private TransformGizmo Tool(EditorTool t) => t == EditorTool.Rotate ? _rotate : t == EditorTool.Scale ? (TransformGizmo)_scale : _move;

    private void Update()
    {
        if (PointerRouter.TypingInField() || Input.GetMouseButton(0)) return;
        if (Input.GetKeyDown(KeyCode.W)) _tool = EditorTool.Move;
        else if (Input.GetKeyDown(KeyCode.E)) _tool = EditorTool.Rotate;
        else if (Input.GetKeyDown(KeyCode.R)) _tool = EditorTool.Scale;
    }

    private void LateUpdate()
    {
        if (_editor == null) _editor = EditorServices.Get<RuntimeModelIo>();
        TransformGizmo active = ActiveGizmo;
        if (active != null && active.IsDragging) return; // the drag works on its frozen selection
        SelectionService sel = _editor != null ? _editor.Selection : null;
        _targets.Clear();
        if (sel != null)
            for (int i = 0; i < sel.Selected.Count; i++)
                if (sel.Selected[i] != null) _targets.Add(sel.Selected[i].transform);
        bool show = _targets.Count > 0 && !PlayModeController.Active;
        bool snap = Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl);
        for (int t = 0; t < 3; t++)
        {
            TransformGizmo g = Tool((EditorTool)t);
            if (g == null) continue;
            g.Configure(_targets.ToArray(), sel != null ? sel.GetPivot() : Vector3.zero, false, snap);
            g.SetVisible(show && g == active);
        }
    }
}
