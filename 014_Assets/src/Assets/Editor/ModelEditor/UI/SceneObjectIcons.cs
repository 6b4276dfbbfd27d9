using UnityEngine;

/// <summary>
/// Per-kind row icon sprites for the Hierarchy tree (group / model / light).
/// Procedural white-alpha mask sprites generated once in code, so they can
/// be recolored per row.
/// </summary>
public static class SceneObjectIcons
{
    private static Sprite _model;
    private static Sprite _light;
    private static Sprite _group;

    public static Sprite For(SceneObjectKind kind)
    {
        switch (kind)
        {
            case SceneObjectKind.Group:
                return GroupIcon();
            case SceneObjectKind.Light:
                return LightIcon();
            default:
                return ModelIcon();
        }
    }

    // Group = a lozenge (diamond) standing for a container of models.
    private static Sprite GroupIcon()
    {
        // Built on first use and cached; Unity's null check rebuilds the sprite if it was
        // destroyed.
        return _group != null ? _group : (_group = Make((x, y, s) => Diamond(x, y, s, 0.34f), "GroupIcon"));
    }

    // Model = a filled square standing for model data.
    private static Sprite ModelIcon()
    {
        return _model != null ? _model : (_model = Make((x, y, s) => Frame(x, y, s, 0.2f), "ModelIcon"));
    }

    // Light = a disc (point light standing for a light object).
    private static Sprite LightIcon()
    {
        return _light != null ? _light : (_light = Make((x, y, s) => Disc(x, y, s, 0.38f), "LightIcon"));
    }

    // A disc of radius s * radius around the center.
    private static bool Disc(float x, float y, float s, float radius)
    {
        float dx = x - s / 2f;
        float dy = y - s / 2f;
        float r = s * radius;
        return dx * dx + dy * dy <= r * r;
    }

    // A diamond (rhombus) of half-width = s * radius around the center.
    private static bool Diamond(float x, float y, float s, float radius)
    {
        float dx = Mathf.Abs(x - s / 2f);
        float dy = Mathf.Abs(y - s / 2f);
        return dx + dy <= s * radius;
    }

    // A filled square inset by s * thickness from every edge.
    private static bool Frame(float x, float y, float s, float thickness)
    {
        float inset = s * thickness;
        return x >= inset && x <= s - inset && y >= inset && y <= s - inset;
    }

    // 32×32 white glyph on transparent.
    private static Sprite Make(System.Func<float, float, float, bool> inside, string name)
    {
        const int size = 32;
        var tex = new Texture2D(size, size, TextureFormat.RGBA32, false)
        {
            name = name
        };
        Color32[] pixels = new Color32[size * size];
        for (int y = 0; y < size; y++)
        {
            for (int x = 0; x < size; x++)
            {
                // Sampled at pixel centers on a 32 px grid. For example, Disc at 0.38 gives r =
                // 12.16 px around (16, 16), and Frame at 0.2 fills pixels 6 through 25.
                pixels[y * size + x] = inside(x + 0.5f, y + 0.5f, size)
                    ? (Color32)Color.white
                    : new Color32(255, 255, 255, 0);
            }
        }
        tex.SetPixels32(pixels);
        tex.Apply();
        // Pixels-per-unit equals size, so the sprite is one unit across.
        return Sprite.Create(tex, new Rect(0, 0, size, size), new Vector2(0.5f, 0.5f), size);
    }
}
