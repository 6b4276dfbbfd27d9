using UnityEngine;

/// <summary>
/// "Scene helper" billboard for lights and cameras. Faces the camera each `LateUpdate`, keeps a fixed world size, and tints the
/// icon with the parent light's colour. One small sprite created lazily on first attach, so no asset prefab has to ship.
/// </summary>
public class HelperIcon : MonoBehaviour
{
    /// <summary>Set by <see cref="Attach"/> so the icon can tint itself with the parent light's colour. `LateUpdate` keeps the
    /// `SpriteRenderer.color` in step with the light's colour.</summary>
    [Tooltip("When set, the icon is tinted with this light's colour so the viewport shows what colour it emits.")]
    [SerializeField] private Light _tintSource;

    private Transform _cam;
    private SpriteRenderer _sr;
    /// <summary>
    /// Readable always returns alpha 1, so this -1 sentinel never matches and the first tinted
    /// frame always writes the colour.
    /// </summary>
    private Color _lastTint = new Color(-1, -1, -1, -1);   // invalid initial value so the first LateUpdate sets (and is then caught by the delta check)

    /// <summary>Fixed world-space size of the icon, independent of the camera distance.</summary>
    [SerializeField] private float _worldSize = 0.5f;

    private void LateUpdate()
    {
        // The camera is cached, and looked up again only once the cached transform is destroyed.
        if (_cam == null)
        {
            var mc = Camera.main;
            if (mc == null) return;
            _cam = mc.transform;
        }
        // Forward points away from the camera, so the sprite's front faces it. The camera's up
        // vector keeps the icon upright in the view.
        transform.rotation = Quaternion.LookRotation(transform.position - _cam.position, _cam.up);

        // Scale is pinned at _worldSize — no distance-from-camera growth.
        transform.localScale = Vector3.one * _worldSize;

        // Tint the icon to the emitted colour every frame so changing the light updates the icon live.
        if (_tintSource == null) return;
        Color c = Readable(_tintSource.color);
        // Skips the renderer write when the light's colour has not changed.
        if (c == _lastTint) return;
        _lastTint = c;
        if (_sr == null) _sr = GetComponent<SpriteRenderer>();
        if (_sr != null) _sr.color = c;
    }

    /// <summary>Keeps a colour readable on an unlit sprite. Floor: max channel >= 0.35 (black becomes a dark grey
    /// glyph); above the floor the colour is unchanged, below it the chromaticity is preserved.</summary>
    private static Color Readable(Color c)
    {
        // For example, (0.1, 0.05, 0) has max 0.1, is scaled by 3.5 and becomes (0.35, 0.175, 0).
        // The light's alpha is ignored.
        float m = Mathf.Max(c.r, Mathf.Max(c.g, c.b));
        if (m < 0.35f)
            c = m <= 0.001f ? new Color(0.35f, 0.35f, 0.35f, 1f) : c * (0.35f / m);
        c.a = 1f;
        return c;
    }

    /// <summary>Idempotently creates an "Icon" child under <paramref name="parent"/> with a round sprite + the
    /// given tint. The icon is a child of the parent so it lives with it (spawn / move / despawn).
    /// <paramref name="sprite"/> overrides the default round disc.
    /// The parent's Light is auto-bound as the tint source so the icon recolours as `light.color` changes.</summary>
    public static void Attach(Transform parent, Color tint, Sprite sprite = null)
    {
        var existing = parent.Find("Icon");
        // DestroyImmediate frees the "Icon" name at once, so repeated calls in one frame never
        // leave two icons.
        if (existing != null) Object.DestroyImmediate(existing.gameObject);

        var go = new GameObject("Icon");
        go.transform.SetParent(parent, false);
        var sr = go.AddComponent<SpriteRenderer>();
        sr.sprite = sprite != null ? sprite : IconSprite();
        // Only the starting colour. When the parent has a Light, LateUpdate replaces it with
        // Readable(light.color).
        sr.color = tint;
        var hi = go.AddComponent<HelperIcon>();
        hi._tintSource = parent.GetComponent<Light>();
    }

    private static Sprite _sprite;
    private static Sprite IconSprite()
    {
        // One sprite is shared by every icon and built on first use.
        if (_sprite != null) return _sprite;
        const int N = 64;
        var tex = new Texture2D(N, N, TextureFormat.RGBA32, false) { name = "HelperIconTex" };
        var px = new Color32[N * N];
        var c = new Vector2(N / 2f, N / 2f);
        // A disc of radius 30 in a 64-px texture leaves a transparent edge. Each pixel is tested
        // at its centre (+0.5).
        float r = 30f;
        for (int y = 0; y < N; y++)
            for (int x = 0; x < N; x++)
            {
                float d = Vector2.Distance(new Vector2(x + 0.5f, y + 0.5f), c);
                px[y * N + x] = d <= r ? new Color32(255, 255, 255, 255) : new Color32(255, 255, 255, 0);
            }
        tex.SetPixels32(px); tex.Apply();
        // Pixels-per-unit equals N, so the sprite is 1 unit wide and `_worldSize` 0.5 shows it 0.5
        // units wide.
        _sprite = Sprite.Create(tex, new Rect(0, 0, N, N), new Vector2(0.5f, 0.5f), N);
        return _sprite;
    }
}
