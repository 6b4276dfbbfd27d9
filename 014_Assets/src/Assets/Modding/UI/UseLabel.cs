using TMPro;
using UnityEngine;
using UnityEngine.UI;

// Text panel for objects that carry a use label: each such object builds one screen-space label from its
// own label fields under a shared overlay canvas. The label starts hidden; callers reveal it through
// SetVisible.
public class UseLabel : MonoBehaviour
{
    [TextArea]
    public string Text = "";
    public float TextSize = 28f;
    public float LabelSize = 1f;           // overall panel scale multiplier
    public Color PanelColor = new Color(0f, 0f, 0f, 0.85f);
    public Color TextColor = Color.white;  // text color
    public string BgSpriteId = "";         // builtin:* or project slot; empty = flat color panel
    public string FontName = "";           // "" = default font; otherwise a known TMP_FontAsset name
    public LabelSource Source;

    public const string LabelName = "__UseLabel";    // label object name
    public const string CanvasName = "__UseLabelsCanvas";

    const float BaseScreenScale = 1.25f;            // label scale at LabelSize 1

    GameObject _label;
    TMP_Text _tmp;
    Image _bg;
    TMP_FontAsset _defaultFont;
    Sprite _userSprite;
    string _userSpriteId;

    void Start()
    {
        EnsureLabel();
        // Labels start hidden and are shown only through SetVisible.
        SetVisible(false);
    }

    void OnDestroy()
    {
        RemoveLabel();
    }

    static Transform LabelCanvas
    {
        get
        {
            // GameObject.Find returns only active objects. If the shared canvas is inactive,
            // another one with the same name is created.
            var go = GameObject.Find(CanvasName);

            if (go == null)
            {
                go = new GameObject(CanvasName, typeof(RectTransform), typeof(Canvas), typeof(CanvasScaler));

                var c = go.GetComponent<Canvas>();

                c.renderMode = RenderMode.ScreenSpaceOverlay;
                c.sortingOrder = -2; // Behind the editor's other overlay canvases.
                c.additionalShaderChannels = AdditionalCanvasShaderChannels.TexCoord1 | AdditionalCanvasShaderChannels.TexCoord2 | AdditionalCanvasShaderChannels.TexCoord3 | AdditionalCanvasShaderChannels.Normal | AdditionalCanvasShaderChannels.Tangent;

                // Constant pixel size keeps the canvas scaleFactor at its plain value.
                // UseLabelBillboard divides by it.
                go.GetComponent<CanvasScaler>().uiScaleMode = CanvasScaler.ScaleMode.ConstantPixelSize;
            }

            return go.transform;
        }
    }

    // Builds the label under the shared screen canvas if this object doesn't have one yet, then applies the
    // current style.
    public void EnsureLabel()
    {
        if (_label == null)
        {
            _label = new GameObject(LabelName, typeof(RectTransform));
            // With worldPositionStays false, the fresh RectTransform's local defaults apply in
            // canvas space.
            _label.transform.SetParent(LabelCanvas, false);

            var rt = (RectTransform)_label.transform;

            rt.anchorMin = rt.anchorMax = Vector2.zero; // screen position comes from the billboard, not anchors
            rt.pivot = new Vector2(0.5f, 0f);           // bottom edge at the anchor point
            rt.sizeDelta = new Vector2(300f, 90f);       // the panel's natural size

            // The billboard positions the label each frame and destroys it once the owner is gone.
            _label.AddComponent<UseLabelBillboard>().Owner = this;

            // Panel child stretched over the root, so the root stays the positioned anchor.
            var panel = new GameObject("Panel", typeof(RectTransform), typeof(Image));

            panel.transform.SetParent(_label.transform, false);

            var panelRt = panel.GetComponent<RectTransform>();

            panelRt.anchorMin = Vector2.zero;
            panelRt.anchorMax = Vector2.one;
            panelRt.offsetMin = Vector2.zero;
            panelRt.offsetMax = Vector2.zero;

            _bg = panel.GetComponent<Image>();
            _bg.raycastTarget = false;

            var textGo = new GameObject("Text", typeof(RectTransform), typeof(TextMeshProUGUI));

            textGo.transform.SetParent(panel.transform, false);

            var textRt = textGo.GetComponent<RectTransform>();

            textRt.anchorMin = Vector2.zero;
            textRt.anchorMax = Vector2.one;
            textRt.offsetMin = new Vector2(12f, 8f);
            textRt.offsetMax = new Vector2(-12f, -8f);

            _tmp = textGo.GetComponent<TextMeshProUGUI>();
            _tmp.alignment = TextAlignmentOptions.Center;
            _tmp.color = Color.white;
            _tmp.raycastTarget = false;

            // This is the font TMP assigned on creation. It is kept as the fallback when FontName
            // doesn't resolve.
            _defaultFont = _tmp.font;
        }

        ApplyStyle();
    }

    public void ApplyStyle()
    {
        if (_tmp != null)
        {
            // The placeholder keeps an empty label visible and selectable in the editor view.
            _tmp.text = string.IsNullOrEmpty(Text) ? "(text)" : Text;
            // The font size is floored at 1, so zero or negative sizes still render.
            _tmp.fontSize = Mathf.Max(1f, TextSize);
            _tmp.color = TextColor;

            var font = UseLabelStyleCatalog.FindFont(FontName);

            _tmp.font = font != null ? font : _defaultFont;
        }

        if (_bg != null)
        {
            _bg.color = PanelColor;

            // Sliced when the sprite has a border, plain otherwise
            var sprite = ResolveBgSprite();

            _bg.sprite = sprite;
            // Any non-zero border component counts as having a border.
            _bg.type = sprite != null && sprite.border.sqrMagnitude > 0f ? Image.Type.Sliced : Image.Type.Simple;
        }

        if (_label != null)
        {
            // Example: LabelSize 2 gives a scale of 2.5. The 0.05 floor gives a smallest scale of
            // 0.0625.
            _label.transform.localScale = Vector3.one * (BaseScreenScale * Mathf.Max(0.05f, LabelSize));
        }
    }

    // Empty id is a flat color panel, builtin:* the catalogue's art, any other id a project-library texture
    // wrapped as a sprite and cached until the id changes.
    Sprite ResolveBgSprite()
    {
        if (string.IsNullOrEmpty(BgSpriteId)) return null;
        if (BgSpriteId.StartsWith(UseLabelStyleCatalog.BuiltinPrefix)) return UseLabelStyleCatalog.FindSprite(BgSpriteId);
        // The cache is reused only for the same id. Any other id builds a new sprite.
        if (_userSprite != null && _userSpriteId == BgSpriteId) return _userSprite;

        var lib = ProjectLibrary.Active;
        var tex = lib != null ? lib.GetTexture(BgSpriteId) : null;

        // A missing texture gives a flat panel. The cache is not touched, so the lookup is retried
        // on the next ApplyStyle.
        if (tex == null) return null;

        // The sprite covers the whole texture with a centred pivot at 100 pixels per unit.
        _userSprite = Sprite.Create(tex, new Rect(0f, 0f, tex.width, tex.height), new Vector2(0.5f, 0.5f), 100f);
        _userSpriteId = BgSpriteId;

        return _userSprite;
    }

    public void SetVisible(bool on)
    {
        if (_label != null) _label.SetActive(on);
    }

    public void RemoveLabel()
    {
        // Destroy is deferred to the end of the frame. Clearing _label right away lets a following
        // EnsureLabel build a fresh label.
        if (_label != null) Destroy(_label);
        _label = null;
    }
}
