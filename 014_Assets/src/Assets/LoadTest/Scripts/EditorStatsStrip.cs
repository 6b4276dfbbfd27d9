/*
 * Fills a text field with geometry statistics. When something is selected, it shows counts
 * gathered from the selected objects' renderers; otherwise it shows scene totals from SceneStats
 * against budgets. Resolve fetches the model IO service and scene controller through
 * EditorServices and subscribes Refresh to selection changes. Update refreshes the text on a fixed
 * interval as well, so budget figures stay current without any event. Update also calls Resolve
 * again each frame until a selection service has been bound.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

/// <summary>
/// Bottom geometry strip: live feedback on the scene budget, or on the current selection
/// when there is one, as plain text above the toolbar.
/// </summary>
public class EditorStatsStrip : MonoBehaviour
{
    [SerializeField] private RuntimeModelIo _editor;
    [SerializeField] private ModelSceneController _sceneController;
    [SerializeField] private TMPro.TMP_Text _text;
    /// <summary>
    /// The interval is in seconds of unscaled time.
    /// </summary>
    [SerializeField] private float _refreshInterval = 1f;

    private SelectionService _selection;
    private float _timer;

    private void OnEnable()
    {
        Resolve();
        Refresh();
    }

    private void OnDisable()
    {
        if (_selection != null)
        {
            _selection.SelectionChanged -= Refresh;
            _selection = null;
        }
    }

    private void Update()
    {
        if (_selection == null) Resolve();

        // Unscaled delta time keeps the refresh running even when the time scale is zero.
        _timer += Time.unscaledDeltaTime;
        if (_timer >= _refreshInterval)
        {
            _timer = 0f;
            Refresh();
        }
    }

    private void Resolve()
    {
        if (_editor == null) _editor = EditorServices.Get<RuntimeModelIo>();
        if (_sceneController == null) _sceneController = EditorServices.Get<ModelSceneController>();

        var sel = _editor != null ? _editor.Selection : null;
        // A null selection never replaces a bound one, so an existing subscription is kept until
        // OnDisable.
        if (sel != null && !ReferenceEquals(sel, _selection))
        {
            if (_selection != null) _selection.SelectionChanged -= Refresh;
            _selection = sel;
            _selection.SelectionChanged += Refresh;
        }
    }

    private void Refresh()
    {
        // Long lines end in an ellipsis when the window is narrow.
        if (_text != null && _text.overflowMode != TMPro.TextOverflowModes.Ellipsis)
            _text.overflowMode = TMPro.TextOverflowModes.Ellipsis;

        if (_text == null) return;

        if (_selection != null && _selection.HasSelection)
            _text.text = SelectionLine(_selection.Selected);
        else
            _text.text = BudgetLine();
    }

    /// <summary>
    /// Whole-model budget against the vertex, texture and material ceilings.
    /// </summary>
    private string BudgetLine()
    {
        var s = SceneStats.Compute(_sceneController != null ? _sceneController.RuntimeModels : null);
        // Integer division rounds down to whole megabytes, so 5,500,000 bytes shows as 5 MB.
        long mb = s.TextureBytes / (1024L * 1024L);
        return "VERTS: " + Group(s.Vertices) + "/" + Group(SceneStats.VertexBudget) + "; " +
               "TEXTURES: " + mb + "/" + 200L + " MB; " +
               "MATERIALS: " + s.Materials + "/" + SceneStats.MaterialBudget + "; " +
               "MODELS: " + s.Models + ";";
    }

    private string SelectionLine(IReadOnlyList<GameObject> selected)
    {
        long verts = 0, tris = 0, texBytes = 0;
        int texCount = 0;
        var seenMeshes = new HashSet<Mesh>();
        var materials = new HashSet<Material>();
        var seenTex = new HashSet<Texture>();

        // The flag turns true once a renderer has been counted. The first counted renderer seeds
        // the bounds, because a default Bounds would also pull in the world origin.
        bool first = false;
        var bounds = new Bounds();

        for (int i = 0; i < selected.Count; i++)
        {
            var go = selected[i];
            if (go == null) continue;
            // Passing true includes renderers on inactive children in the totals.
            var renderers = go.GetComponentsInChildren<Renderer>(true);
            for (int r = 0; r < renderers.Length; r++)
            {
                var rend = renderers[r];
                if (rend == null) continue;
                // Outline hulls and editor helper renderers are skipped, so highlight and helper
                // geometry does not add to the figures.
                if (rend.GetComponent<OutlineHull>() != null) continue;
                if (MaterialSlots.IsEditorHelper(rend)) continue;

                if (!first) { bounds = rend.bounds; first = true; }
                else bounds.Encapsulate(rend.bounds);

                var mesh = ModelRenderModeController.GetBaseMesh(rend);
                // HashSet.Add returns false for a mesh already counted, so a mesh shared by
                // several renderers adds its vertices and triangles only once.
                if (mesh != null && seenMeshes.Add(mesh))
                {
                    verts += mesh.vertexCount;
                    // Each submesh contributes its index count divided by three, so 36 indices
                    // count as 12 triangles.
                    for (int sm = 0; sm < mesh.subMeshCount; sm++)
                        tris += mesh.GetIndexCount(sm) / 3;
                }

                var mats = rend.sharedMaterials;
                for (int m = 0; m < mats.Length; m++)
                {
                    var mat = mats[m];
                    // Materials, and the textures they reference, are likewise counted once across
                    // the whole selection, even when shared.
                    if (mat == null || !materials.Add(mat)) continue;
                    int[] ids = mat.GetTexturePropertyNameIDs();
                    for (int p = 0; p < ids.Length; p++)
                    {
                        var tex = mat.GetTexture(ids[p]);
                        if (tex == null || !seenTex.Add(tex)) continue;
                        texCount++;
                        texBytes += UnityEngine.Profiling.Profiler.GetRuntimeMemorySizeLong(tex);
                    }
                }
            }
        }

        // A selection with no counted renderer reports a size of zero on every axis.
        var size = first ? bounds.size : Vector3.zero;

        // OBJECTS is the raw selection count, including entries that were skipped above as null.
        return "OBJECTS: " + selected.Count + "; " +
               "TRIANGLES: " + Group(tris) + "; " +
               "VERTICES: " + Group(verts) + "; " +
               "MATERIALS: " + materials.Count + "; " +
               "TEXTURES " + texCount + " (" + (texBytes / (1024L * 1024L)) + " MB); " +
               "SIZE: " + Meters(size.x) + " X " + Meters(size.y) + " X " + Meters(size.z);
    }

    private static string Group(long v)
    {
        // Thousands are separated by spaces: 1234567 becomes "1,234,567" and then "1 234 567".
        return v.ToString("N0", CultureInfo.InvariantCulture).Replace(",", " ");
    }

    private static string Meters(float v)
    {
        // Shows up to two decimals with trailing zeros dropped: 1.5 shows as "1.5m" and 2 as "2m".
        return v.ToString("0.##", CultureInfo.InvariantCulture) + "m";
    }
}
