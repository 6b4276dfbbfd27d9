/*
 * Shows vertex, texture-memory, material and model totals for the scene controller's runtime
 * models against the SceneStats budgets. Each Refresh calls SceneStats.Compute once, writes the
 * text fields, then sizes and colours the three bars. Refresh runs on enable, on Open, when Toggle
 * makes the panel visible, and every _refreshInterval seconds from Update. The text layout depends
 * on whether per-stat labels are assigned.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

// Live scene budget panel. Reads SceneStats once per RefreshInterval.
// Numbers + budget bars update automatically when the model swaps, materials
// change, RenderMode flips, etc.
public class SceneStatsPanel : MonoBehaviour
{
    /// <summary>
    /// Filled from EditorServices in OnEnable when left empty; if it is still null, Compute
    /// receives null and every stat reads zero.
    /// </summary>
    [SerializeField] ModelSceneController _sceneController;
    [SerializeField] GameObject _panelRoot;   // outer window aggregator (hidden by default)
    [SerializeField] TMP_Text  _vertsText;
    [SerializeField] TMP_Text  _texText;
    [SerializeField] TMP_Text  _matText;
    [SerializeField] TMP_Text  _modelsText;
    // Optional per-stat labels; when present the value texts show bare ratios.
    [SerializeField] TMP_Text  _vertsLabel;
    [SerializeField] TMP_Text  _texLabel;
    [SerializeField] TMP_Text  _matLabel;
    [SerializeField] TMP_Text  _modelsLabel;
    [SerializeField] Image     _vertsBar;
    [SerializeField] Image     _texBar;
    [SerializeField] Image     _matBar;
    [SerializeField] Button    _closeButton;
    [SerializeField] Color     _okColor   = new Color(0.50f, 0.85f, 0.40f, 1f);
    /// <summary>
    /// A bar uses this colour only when its value is strictly above the budget; a value exactly at
    /// the budget stays _okColor.
    /// </summary>
    [SerializeField] Color     _overColor = new Color(0.90f, 0.35f, 0.30f, 1f);
    /// <summary>
    /// Seconds of unscaled time, so refreshes continue while Time.timeScale is 0; a value of zero
    /// or less refreshes every frame.
    /// </summary>
    [SerializeField] float     _refreshInterval = 1.0f;

    /// <summary>
    /// Reset to zero after each refresh rather than reduced by the interval, so any overshoot past
    /// the interval is dropped.
    /// </summary>
    float _timer;

    void OnEnable()
    {
        if (_sceneController == null) _sceneController = EditorServices.Get<ModelSceneController>();
        // Added here and removed in OnDisable, so repeated enable and disable cycles do not stack
        // duplicate Close listeners.
        if (_closeButton != null) _closeButton.onClick.AddListener(Close);
        Refresh();
    }
    void OnDisable()
    {
        if (_closeButton != null) _closeButton.onClick.RemoveListener(Close);
    }

    /// <summary>
    /// Refresh runs even when _panelRoot is unassigned, so the texts stay current.
    /// </summary>
    public void Open()  { if (_panelRoot != null) _panelRoot.SetActive(true); Refresh(); }
    public void Toggle()
    {
        if (_panelRoot == null) return;
        // Uses the root's own active flag, not activeInHierarchy, so a root whose parent is hidden
        // still counts as shown.
        bool show = !_panelRoot.activeSelf;
        _panelRoot.SetActive(show);
        if (show) Refresh();
    }

    public void Hide()  { if (_panelRoot != null) _panelRoot.SetActive(false); }

    void Close()        { if (_panelRoot != null) _panelRoot.SetActive(false); }

    /// <summary>
    /// Update follows this component's enabled state, not _panelRoot's, so while this component
    /// stays enabled the stats keep being recomputed after Hide or Close.
    /// </summary>
    void Update()
    {
        _timer += Time.unscaledDeltaTime;
        if (_timer < _refreshInterval) return;
        _timer = 0f;
        Refresh();
    }

    void Refresh()
    {
        var stats = SceneStats.Compute(_sceneController != null ? _sceneController.RuntimeModels : null);
        // Only _vertsLabel decides the layout; the other labels may be missing, since SetText
        // skips null targets.
        bool placeholders = _vertsLabel != null;

        if (placeholders)
        {
            SetText(_modelsLabel, ModelViewLocalization.Get("model_editor.stats.label_models", "Models"));
            SetText(_vertsLabel,  ModelViewLocalization.Get("model_editor.stats.label_verts", "Vertices"));
            SetText(_texLabel,    ModelViewLocalization.Get("model_editor.stats.label_textures", "Textures"));
            SetText(_matLabel,    ModelViewLocalization.Get("model_editor.stats.label_materials", "Materials"));
            SetText(_modelsText, stats.Models.ToString());
            SetText(_vertsText,  ModelViewLocalization.Format("model_editor.stats.value_ratio", "{0} / {1}", stats.Vertices.ToString("N0"), SceneStats.VertexBudget.ToString("N0")));
            // Integer division truncates: 1.9 MB of textures shows as 1, and the 200 MB budget
            // shows as 200.
            SetText(_texText,    ModelViewLocalization.Format("model_editor.stats.value_mb", "{0} / {1} MB", stats.TextureBytes / (1024 * 1024), SceneStats.TextureByteBudget / (1024 * 1024)));
            SetText(_matText,    ModelViewLocalization.Format("model_editor.stats.value_ratio", "{0} / {1}", stats.Materials, SceneStats.MaterialBudget));
        }
        else
        {
            SetText(_vertsText,  ModelViewLocalization.Format("model_editor.stats.panel_verts", "Verts: {0} / {1}", stats.Vertices.ToString("N0"), SceneStats.VertexBudget.ToString("N0")));
            SetText(_texText,    ModelViewLocalization.Format("model_editor.stats.panel_textures", "Textures: {0} / {1} MB", stats.TextureBytes / (1024 * 1024), SceneStats.TextureByteBudget / (1024 * 1024)));
            SetText(_matText,    ModelViewLocalization.Format("model_editor.stats.panel_materials", "Materials: {0} / {1}", stats.Materials, SceneStats.MaterialBudget));
            SetText(_modelsText, ModelViewLocalization.Format("model_editor.stats.panel_models", "Models: {0}", stats.Models));
        }

        SetBar(_vertsBar, stats.Vertices,     SceneStats.VertexBudget);
        SetBar(_texBar,   stats.TextureBytes, SceneStats.TextureByteBudget);
        SetBar(_matBar,   stats.Materials,    SceneStats.MaterialBudget);
    }

    static void SetText(TMP_Text t, string s) { if (t != null) t.text = s; }

    void SetBar(Image bar, long value, long budget)
    {
        if (bar == null) return;
        // Example: 250,000 of 500,000 vertices fills half the bar; 600,000 clamps to a full bar. A
        // zero budget yields an empty bar.
        bar.fillAmount = budget > 0 ? Mathf.Clamp01((float)value / budget) : 0f;
        bar.color      = value > budget ? _overColor : _okColor;
    }
}
