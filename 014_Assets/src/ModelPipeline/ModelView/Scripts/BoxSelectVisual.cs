using UnityEngine;

/// <summary>
/// The rubber-band rectangle's visuals: ONE RectTransform, positioned and sized in
/// its parent's local space from two screen points.
/// </summary>
public class BoxSelectVisual : MonoBehaviour
{
    public static BoxSelectVisual Instance;

    [SerializeField] private RectTransform _rect;
    [SerializeField] private Canvas _canvas;

    private void Awake()
    {
        // The last instance to wake wins. OnDestroy clears the reference only while it still
        // points here.
        Instance = this;
        if (_rect != null) _rect.gameObject.SetActive(false);
    }

    private void OnDestroy()
    {
        if (Instance == this) Instance = null;
    }

    public static void Show(Vector2 screenA, Vector2 screenB)
    {
        if (Instance == null || Instance._rect == null) return;
        var go = Instance._rect;
        if (!go.gameObject.activeSelf) go.gameObject.SetActive(true);
        // Both points are converted into the parent's local space, so the parent must be a
        // RectTransform.
        var r = go.parent as RectTransform;
        // Overlay canvases take no camera; screen-space-camera/world ones project with theirs.
        var cam = Instance._canvas != null && Instance._canvas.renderMode != RenderMode.ScreenSpaceOverlay
            ? Instance._canvas.worldCamera : null;
        RectTransformUtility.ScreenPointToLocalPointInRectangle(r, screenA, cam, out var a);
        RectTransformUtility.ScreenPointToLocalPointInRectangle(r, screenB, cam, out var b);
        // Min and Max give a positive size for any drag direction: a=(50,80) and b=(10,20) place
        // the rect at (10,20) with size (40,60).
        var min = Vector2.Min(a, b);
        var max = Vector2.Max(a, b);
        go.anchoredPosition = min;            // bottom-left anchored rect, offsets measured from it
        go.sizeDelta = max - min;
    }

    public static void Hide()
    {
        if (Instance != null && Instance._rect != null) Instance._rect.gameObject.SetActive(false);
    }
}
