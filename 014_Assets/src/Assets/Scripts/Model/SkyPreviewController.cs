using UnityEngine;
using UnityEngine.UI;
using DORVILIN.UI;

// The Environment section's skybox preview: a "current sky" strip (the live
// RenderSettings skybox, sampled into a 64-tall vertical gradient) plus
// preset thumbnails using the same banding, each previewing its own bundled
// cubemap (CubemapBuilder.BuildPreset). Tapping a preset forwards to
// EnvironmentSection.SelectPreset and the main preview refreshes.
public class SkyPreviewController : MonoBehaviour
{
    [SerializeField] private EnvironmentSection _section;
    [SerializeField] private SceneSettings _settings;
    [SerializeField] private RawImage[] _presetPreviews = new RawImage[3];
    [SerializeField] private Button[] _presetButtons = new Button[3];
    [SerializeField] private Image[] _presetRings = new Image[3];
    [SerializeField] private RawImage _mainPreview;
    [SerializeField] private float _refreshInterval = 1f;

    private Texture2D _mainTex;                // owned, 1 × 64, rebuilt in place
    private Texture2D[] _thumbTexes;           // owned, built once on enable
    private float _timer;
    private bool _thumbsBuilt;

    private void OnEnable()
    {
        if (_settings == null) _settings = EditorServices.Get<SceneSettings>();
        // Bind each preset button; hide buttons beyond the available presets.
        for (int i = 0; i < _presetButtons.Length; i++)
        {
            if (_presetButtons[i] == null) continue;
            // Copies the loop index so each listener keeps its own preset index rather than the
            // final value of i.
            int captured = i;
            _presetButtons[i].onClick.AddListener(() => OnPreset(captured));
            // Buttons past PresetCount are hidden but still bound.
            _presetButtons[i].gameObject.SetActive(captured < CubemapBuilder.PresetCount);
        }
        BuildThumbs();
        RefreshMain();
        UpdateRings();
    }

    private void OnDisable()
    {
        // Removes the handlers added in OnEnable so that re-enabling doesn't stack duplicate
        // clicks.
        for (int i = 0; i < _presetButtons.Length; i++)
            if (_presetButtons[i] != null)
                _presetButtons[i].onClick.RemoveAllListeners();
    }

    private void Update()
    {
        // Unscaled time, so the refresh keeps running while timeScale is 0.
        _timer += Time.unscaledDeltaTime;
        if (_timer >= _refreshInterval)
        {
            _timer = 0f;
            RefreshMain();           // sky/Tint may change via imports or presets
            UpdateRings();           // _settings change must ring without a click
        }
    }

    private void OnPreset(int i)
    {
        if (_section != null) _section.SelectPreset(i);
        RefreshMain();
        UpdateRings();
    }

    private void UpdateRings()
    {
        // With no settings, -1 matches no slot and every ring stays dimmed.
        int idx = _settings != null ? _settings.PresetIndex : -1;
        for (int i = 0; i < _presetRings.Length; i++)
            if (_presetRings[i] != null)
                _presetRings[i].color = i == idx ? EditorUiPalette.Accent : new Color(1f, 1f, 1f, 0.5f);
    }

    // Current RenderSettings skybox: its cubemap's ground → horizon → zenith
    // gradient when _Tex is a Cubemap, else a uniform tint — tinted by the
    // settings' Tint color.
    private void RefreshMain()
    {
        if (_mainPreview == null) return;
        var sky = RenderSettings.skybox;
        var cube = sky != null && sky.HasProperty("_Tex") ? sky.GetTexture("_Tex") as Cubemap : null;
        var tint = _settings != null ? _settings.Tint : Color.white;
        FillGradient(ref _mainTex, cube, tint);
        _mainPreview.texture = _mainTex;
        _mainPreview.color = Color.white;
    }

    // One thumb per bundled cubemap. Built once on first enable — the
    // cubemaps are cached statics, only the 1 × 64 gradient textures are ours.
    private void BuildThumbs()
    {
        if (_thumbsBuilt) return;
        _thumbsBuilt = true;
        // Sized by the preview slots. Entries past PresetCount stay null.
        if (_thumbTexes == null) _thumbTexes = new Texture2D[_presetPreviews.Length];

        // Defensive: if the inspector array has more slots than cubemap
        // definitions, only fill the ones that have a corresponding cubemap.
        int count = Mathf.Min(_presetPreviews.Length, CubemapBuilder.PresetCount);
        for (int i = 0; i < count; i++)
        {
            if (_presetPreviews[i] == null) continue;
            var cube = CubemapBuilder.BuildPreset(i);
            FillGradient(ref _thumbTexes[i], cube, Color.white);
            _presetPreviews[i].texture = _thumbTexes[i];
            _presetPreviews[i].color = Color.white;
        }
    }

    // Rebuild the persistent 1 × 64 gradient from an optional cubemap: the
    // centre pixels of the down, forward and up faces give ground, horizon
    // and zenith colors.
    private static void FillGradient(ref Texture2D tex, Cubemap cube, Color tint)
    {
        Color zenith = tint, horizon = tint, ground = tint;
        if (cube != null)
        {
            try
            {
                // The centre of each face, e.g. pixel 64 on a 128-wide cubemap.
                int mid = cube.width / 2;
                zenith = cube.GetPixel(CubemapFace.PositiveY, mid, mid) * tint;
                horizon = cube.GetPixel(CubemapFace.PositiveZ, mid, mid) * tint;
                ground = cube.GetPixel(CubemapFace.NegativeY, mid, mid) * tint;
            }
            catch (UnityException) { /* unreadable cube — uniform-tint strips */ }
        }

        if (tex == null)
        {
            tex = new Texture2D(1, 64, TextureFormat.RGBA32, false) { wrapMode = TextureWrapMode.Clamp, filterMode = FilterMode.Bilinear };
        }

        for (int i = 0; i < 64; i++)
        {
            // Row 0 (bottom) is ground, row 63 is zenith, and the horizon sits between rows 31
            // (t≈0.49) and 32 (t≈0.51).
            float t = i / 63f;
            Color pixel = t > 0.5f
                ? Color.Lerp(horizon, zenith, (t - 0.5f) * 2f)
                : Color.Lerp(ground, horizon, t * 2f);
            // Forced opaque so a tint's alpha never fades the strip.
            pixel.a = 1f;
            tex.SetPixel(0, i, pixel);
        }
        // Uploads the pixels. Without this call the RawImage keeps showing the old contents.
        tex.Apply();
    }

    private void OnDestroy()
    {
        // Created with new, so it is not freed with the component and must be destroyed here.
        if (_mainTex != null) Destroy(_mainTex);
        // The RawImages only reference the textures; the owned Texture2D
        // instances must be destroyed here.
        if (_thumbTexes != null)
            for (int i = 0; i < _thumbTexes.Length; i++)
                if (_thumbTexes[i] != null) Destroy(_thumbTexes[i]);
    }
}
