using UnityEngine;

// The app's cursor: shown or hidden by the camera and the menus, and swapped for the OS cursor while a native dialog is open.
public class CustomCursorHandler : MonoBehaviour, IServiceEntry
{
    [SerializeField] private Texture2D _cursorTexture;
    [SerializeField] private Vector2 _hotspot;

    private static CustomCursorHandler _instance;

    public void Init()
    {
        _instance = this;
        ApplyCustomCursor();
    }

    public void ToggleCursor(bool visible)
    {
        Cursor.visible = visible;
    }

    public static void BeginSystemCursor()
    {
        Cursor.SetCursor(null, Vector2.zero, CursorMode.Auto);
        Cursor.visible = true;
    }

    public static void EndSystemCursor()
    {
        if (_instance != null)
            _instance.ApplyCustomCursor();
    }

    private void ApplyCustomCursor()
    {
        Cursor.SetCursor(_cursorTexture, _hotspot, CursorMode.Auto);
    }
}
