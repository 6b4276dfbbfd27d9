/*
 * Lets the user choose an RGBA color with a hue slider, a saturation/value square, an alpha slider
 * and a hex text field, all backed by the hue, saturation, value and alpha fields. Init must run
 * first: once, it builds the hue strip and SV texture and adds the listeners, then it loads a
 * starting color without raising ColorChanged. Each input updates its share of that state and ends
 * in UpdatePreview, which refreshes the alpha ramp, preview tint and hex text and then raises
 * ColorChanged. OnDestroy removes the listeners and destroys the textures and sprites created
 * here.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ColorPickerHSV : MonoBehaviour, IPointerDownHandler, IDragHandler
{
    [Header("UI References")]
    [SerializeField] private Slider _hueSlider;
    [SerializeField] private Image _hueBackground;
    [SerializeField] private RawImage _svImage;
    [SerializeField] private RectTransform _svHandle;
    [SerializeField] private Image _previewImage;
    [SerializeField] private TMP_InputField _hexField;

    // Alpha slider (assign a Slider with 0..1)
    [SerializeField] private Slider _alphaSlider;

    // Background for the alpha slider (slider fill shows color with alpha)
    [SerializeField] private Image _alphaBackground;

    [Header("Config")]
    [SerializeField] private int _svTextureResolution = 128;
    [SerializeField] private int _hueTextureResolution = 360;

    public event Action<Color> ColorChanged;

    // Textures
    private Texture2D _svTexture;
    private Texture2D _hueTexture;
    private Sprite _hueSprite;

    // Alpha ramp texture + cached RGB for the ramp
    private Texture2D _alphaTexture;
    private Sprite _alphaSprite;
    /// <summary>
    /// Components of -1 can never equal an HSVToRGB result, which lies in 0..1, so the first
    /// UpdateAlphaTexture call always fills the ramp.
    /// </summary>
    private Color _alphaRampRgb = new Color(-1, -1, -1); // dirty sentinel

    // HSV state
    private float _hue = 0f;
    private float _saturation = 1f;
    private float _value = 1f;

    // Alpha state
    private float _alpha = 1f;

    // Guards
    private bool _isInitialized = false;

    /// <summary>
    /// Recomputed from the HSV fields on every read, with alpha taken from _alpha.
    /// </summary>
    public Color SelectedColor
    {
        get
        {
            Color c = Color.HSVToRGB(_hue, _saturation, _value);
            c.a = _alpha;
            return c;
        }
    }

    /// <summary>
    /// A repeat call only reapplies the color; the guard keeps textures from being rebuilt and
    /// listeners from being added twice.
    /// </summary>
    public void Init(Color saved)
    {
        if (!_isInitialized)
        {
            SetupHueSlider();
            GenerateSVTexture();


            if (_hueSlider != null)
                _hueSlider.onValueChanged.AddListener(OnHueChanged);

            if (_hexField != null)
                _hexField.onEndEdit.AddListener(OnHexEntered);

            // Wire up alpha slider once
            if (_alphaSlider != null)
            {
                _alphaSlider.minValue = 0f;
                _alphaSlider.maxValue = 1f;
                _alphaSlider.wholeNumbers = false;
                _alphaSlider.onValueChanged.AddListener(OnAlphaChanged);
                SetupAlphaSlider();
            }

            _isInitialized = true;
        }

        // Applied without notify, so restoring a saved color does not raise ColorChanged.
        SetColorWithoutNotify(saved);
    }

    public void SetColor(Color c)
    {
        SetColorWithoutNotify(c);
        ColorChanged?.Invoke(SelectedColor);
    }

    public void SetColorWithoutNotify(Color saved)
    {
        Color.RGBToHSV(saved, out _hue, out _saturation, out _value);
        _alpha = saved.a; // 0..1

        if (_hueSlider != null)
        {
            // SetValueWithoutNotify keeps OnHueChanged from running and raising ColorChanged
            // during a programmatic set.
            _hueSlider.SetValueWithoutNotify(_hue);
        }

        if (_alphaSlider != null)
        {
            _alphaSlider.SetValueWithoutNotify(_alpha);
        }

        // Hue may have changed, so the SV square is redrawn before the handle and preview are
        // updated.
        UpdateSVTexture();
        UpdateHandlePosition();
        UpdatePreview(false);
    }

    private void SetupHueSlider()
    {
        // Has a floor of 16 columns. Column x gets hue x/(resolution-1), so the strip runs from
        // hue 0 at the left to 1 at the right; with 360 columns, column 180 is hue 180/359 ≈
        // 0.501.
        int resolution = Mathf.Max(16, _hueTextureResolution);
        _hueTexture = new Texture2D(resolution, 8, TextureFormat.RGBA32, false);
        _hueTexture.wrapMode = TextureWrapMode.Clamp;
        _hueTexture.filterMode = FilterMode.Bilinear;

        for (int x = 0; x < resolution; x++)
        {
            Color color = Color.HSVToRGB(x / (float)(resolution - 1), 1f, 1f);
            for (int y = 0; y < _hueTexture.height; y++)
            {
                _hueTexture.SetPixel(x, y, color);
            }
        }
        _hueTexture.Apply();

        if (_hueBackground != null)
        {
            // Drops any earlier sprite before a new one replaces it.
            if (_hueSprite != null) Destroy(_hueSprite);
            
            _hueSprite = Sprite.Create(
                _hueTexture,
                new Rect(0f, 0f, _hueTexture.width, _hueTexture.height),
                new Vector2(0.5f, 0.5f)
            );

            _hueBackground.sprite = _hueSprite;
            _hueBackground.type = Image.Type.Simple;
            _hueBackground.preserveAspect = false;
            _hueBackground.color = Color.white;
        }

        if (_hueSlider != null)
        {
            // A 0..1 range matches the hue range, so OnHueChanged can use the slider value as the
            // hue directly.
            _hueSlider.minValue = 0f;
            _hueSlider.maxValue = 1f;
            _hueSlider.wholeNumbers = false;
        }
    }

    // Build a small color->transparent ramp for the alpha Image background
    private void SetupAlphaSlider()
    {
        if (_alphaBackground == null) return;

        // A 64x8 strip; column x gets alpha x/63.
        _alphaTexture = new Texture2D(64, 8, TextureFormat.RGBA32, false);
        _alphaTexture.wrapMode = TextureWrapMode.Clamp;
        _alphaTexture.filterMode = FilterMode.Bilinear;

        _alphaSprite = Sprite.Create(
            _alphaTexture,
            new Rect(0f, 0f, _alphaTexture.width, _alphaTexture.height),
            new Vector2(0.5f, 0.5f)
        );

        _alphaBackground.sprite = _alphaSprite;
        _alphaBackground.type = Image.Type.Simple;
        _alphaBackground.preserveAspect = false;
        _alphaBackground.color = Color.white;

        // Fills the ramp right away; the sentinel RGB guarantees the early-exit check passes.
        UpdateAlphaTexture();
    }

    // Only rebuild ramp when hue/sat/val changes
    private void UpdateAlphaTexture()
    {
        if (_alphaTexture == null) return;

        Color rgb = Color.HSVToRGB(_hue, _saturation, _value);
        // Skips the redraw when every channel is within 0.002 of the last ramp color, so
        // alpha-only changes do not rewrite all 512 pixels.
        if (Mathf.Abs(rgb.r - _alphaRampRgb.r) < 0.002f &&
            Mathf.Abs(rgb.g - _alphaRampRgb.g) < 0.002f &&
            Mathf.Abs(rgb.b - _alphaRampRgb.b) < 0.002f)
        {
            return;
        }

        _alphaRampRgb = rgb;
        int h = _alphaTexture.height;
        int w = _alphaTexture.width;

        for (int x = 0; x < w; x++)
        {
            // For example, x = 0 gives alpha 0 and x = 63 gives alpha 1.
            float t = x / (float)(w - 1);
            Color col = new Color(rgb.r, rgb.g, rgb.b, t);
            for (int y = 0; y < h; y++)
            {
                _alphaTexture.SetPixel(x, y, col);
            }
        }
        _alphaTexture.Apply();
    }

    private void OnHueChanged(float newHue)
    {
        _hue = Mathf.Clamp01(newHue);

        // A hue change redraws the SV square but keeps saturation, value and the handle where they
        // are.
        UpdateSVTexture();
        UpdatePreview();
    }

    // Alpha change handler
    private void OnAlphaChanged(float a)
    {
        // Only alpha changes, so neither texture is redrawn here; UpdatePreview's ramp check also
        // finds the same RGB and skips.
        _alpha = Mathf.Clamp01(a);
        UpdatePreview();
    }

    private void GenerateSVTexture()
    {
        // Square with a 16-pixel minimum; its pixels are filled later by UpdateSVTexture.
        int resolution = Mathf.Max(16, _svTextureResolution);
        _svTexture = new Texture2D(resolution, resolution, TextureFormat.RGBA32, false);
        _svTexture.wrapMode = TextureWrapMode.Clamp;
        _svTexture.filterMode = FilterMode.Bilinear;

        if (_svImage != null)
        {
            _svImage.texture = _svTexture;
        }
    }

    private void UpdateSVTexture()
    {
        if (_svTexture == null) return;

        int w = _svTexture.width;
        int h = _svTexture.height;

        // Rows map to value and columns to saturation at the current hue. Bottom rows are black,
        // the top-left pixel is white and the top-right one is the pure hue, e.g. pixel (127,127)
        // at resolution 128.
        for (int yy = 0; yy < h; yy++)
        {
            float v = yy / (float)(h - 1);
            for (int xx = 0; xx < w; xx++)
            {
                float s = xx / (float)(w - 1);
                Color c = Color.HSVToRGB(_hue, s, v);
                _svTexture.SetPixel(xx, yy, c);
            }
        }
        _svTexture.Apply();
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        PickSV(eventData);
    }

    public void OnDrag(PointerEventData eventData)
    {
        PickSV(eventData);
    }

    private void PickSV(PointerEventData eventData)
    {
        if (_svImage == null) return;

        Vector2 localPoint;
        // The return value is ignored; points outside the rectangle are handled by the clamps
        // below.
        RectTransformUtility.ScreenPointToLocalPointInRectangle(
            _svImage.rectTransform,
            eventData.position,
            eventData.pressEventCamera,
            out localPoint
        );

        Rect rect = _svImage.rectTransform.rect;
        float width = rect.width;
        float height = rect.height;

        // Normalizes the point within the rect. For example, width 200, xMin -100 and local x 50
        // give (50+100)/200 = 0.75 saturation. Points past an edge clamp to 0 or 1.
        _saturation = Mathf.Clamp01((localPoint.x - rect.xMin) / width);
        _value = Mathf.Clamp01((localPoint.y - rect.yMin) / height);

        // Hue is unchanged, so the SV texture is not redrawn.
        UpdateHandlePosition();
        UpdatePreview();
    }

    private void UpdateHandlePosition()
    {
        if (_svHandle == null || _svImage == null) return;

        Rect rect = _svImage.rectTransform.rect;
        // Offsets are measured from the rect center, e.g. saturation 0.75 on width 200 gives x =
        // 50. They match the picked point only when the handle is anchored at the SV image's
        // center.
        Vector2 pos = new Vector2(
            rect.width * (_saturation - 0.5f),
            rect.height * (_value - 0.5f)
        );
        _svHandle.anchoredPosition = pos;
    }

    /// <summary>
    /// notify is false only when called from SetColorWithoutNotify.
    /// </summary>
    private void UpdatePreview(bool notify = true)
    {
        // SelectedColor already includes alpha, so preview updates alpha too
        Color c = SelectedColor;

        // Keep ramp in sync with hue/sat/val
        UpdateAlphaTexture();

        if (_previewImage != null)
        {
            // Includes alpha when tinting the image
            _previewImage.color = c;
        }

        if (_hexField != null)
        {
            // ToHtmlStringRGB leaves out alpha, so the field shows six hex digits only.
            string hex = "#" + ColorUtility.ToHtmlStringRGB(c);
            _hexField.SetTextWithoutNotify(hex);
        }

        if (notify) ColorChanged?.Invoke(c);
    }

    private void OnHexEntered(string text)
    {
        // Blank input restores the current color's hex and leaves the state unchanged.
        if (string.IsNullOrWhiteSpace(text))
        {
            if (_hexField != null)
                _hexField.SetTextWithoutNotify("#" + ColorUtility.ToHtmlStringRGB(SelectedColor));
            return;
        }

        string trimmed = text.Trim();
        // Adding the prefix lets a bare entry such as FF8800 parse.
        if (!trimmed.StartsWith("#"))
            trimmed = "#" + trimmed;

        // If an eight-digit hex parses, its alpha is replaced on the next line.
        if (ColorUtility.TryParseHtmlString(trimmed, out Color c))
        {
            c.a = _alpha;                // preserve current alpha when typing RGB hex
            SetColor(c);
        }
        else
        {
            // Invalid text is replaced with the current color so the field never shows something
            // that was not applied.
            if (_hexField != null)
                _hexField.SetTextWithoutNotify("#" + ColorUtility.ToHtmlStringRGB(SelectedColor));
        }
    }

    /// <summary>
    /// Runtime-created textures and sprites are not freed with the component, so they are destroyed
    /// explicitly here.
    /// </summary>
    private void OnDestroy()
    {
        if (_hueSlider != null)
            _hueSlider.onValueChanged.RemoveListener(OnHueChanged);

        if (_hexField != null)
            _hexField.onEndEdit.RemoveListener(OnHexEntered);

        if (_alphaSlider != null)
            _alphaSlider.onValueChanged.RemoveListener(OnAlphaChanged);

        if (_hueSprite != null)
            Destroy(_hueSprite);

        if (_hueTexture != null)
            Destroy(_hueTexture);

        if (_svTexture != null)
            Destroy(_svTexture);

        if (_alphaSprite != null)
            Destroy(_alphaSprite);

        if (_alphaTexture != null)
            Destroy(_alphaTexture);
    }
}
