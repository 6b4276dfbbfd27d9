/*
 * Maps up to three loading phases onto one slider on the LoadingCanvas: preload, scene and model.
 * Begin must run first, because it picks the phase ranges, resets the value and starts the screen.
 * Preload, Scene and Model then lerp their own 0..1 progress into their range, and Apply shows the
 * highest value reached so far.
 */
using UnityEngine;

/// <summary>
/// Прогресс полноэкранной загрузки модели: шкала делится на доли предзагрузки, сцены и модели.
/// Если первая модель предзагружается, сцене и модели достаются последние 40% шкалы;
/// иначе сцене — первые 25%, модели — остальное. Прогресс никогда не уменьшается.
/// </summary>
public static class ModelLoadingScreen
{
    static float _value;
    static float _sceneFrom;
    static float _sceneTo;
    static float _modelFrom;
    static float _modelTo;

    public static bool Wants(ModelOpenRequest request)
    {
        // The full screen is used only when requested and the editor is not being opened.
        return request != null && request.ShowFullLoadingScreen && !request.OpenEditor;
    }

    public static void Begin(ModelOpenRequest request, bool preloadsFirstModel)
    {
        if (!ServiceLocator.TryResolve<LoadingCanvas>(out var canvas) || canvas == null)
            return;

        // With preload, Preload spans 0 to 0.6 because its range ends at _sceneFrom; without
        // preload, Preload maps to 0 only.
        if (preloadsFirstModel)
        {
            _sceneFrom = 0.6f;
            _sceneTo = 0.8f;
            _modelFrom = 0.8f;
            _modelTo = 1f;
        }
        else
        {
            _sceneFrom = 0f;
            _sceneTo = 0.25f;
            _modelFrom = 0.25f;
            _modelTo = 1f;
        }

        // Reset here because Apply only ever raises the value; otherwise a second load would start
        // at the previous maximum.
        _value = 0f;
        Sprite thumbnail = null;
        if (!string.IsNullOrWhiteSpace(request.ProjectId) &&
            ServiceLocator.TryResolve<ProjectsRepository>(out var projects) &&
            projects != null)
        {
            var loadedProject = projects.GetOrCreate(request.ProjectId);
            if (loadedProject != null) thumbnail = loadedProject.Thumbnail;
        }

        canvas.StartLoadingScreen(true, thumbnail, request.ProjectTitleRu,
            request.ProjectTitleEn, null, null, false);
        Apply(canvas, 0f);
    }

    public static void Preload(float progress01)
    {
        Report(0f, _sceneFrom, progress01);
    }

    public static void Scene(float progress01)
    {
        Report(_sceneFrom, _sceneTo, progress01);
    }

    public static void Model(float progress01)
    {
        Report(_modelFrom, _modelTo, progress01);
    }

    static void Report(float from, float to, float progress01)
    {
        // Reports are ignored unless the long loading screen is active.
        if (!ServiceLocator.TryResolve<LoadingCanvas>(out var canvas) ||
            canvas == null || !canvas.IsLongLoadingActive)
            return;

        // With preload, Scene(0.5) gives lerp(0.6, 0.8, 0.5) = 0.7, shown as 70%.
        Apply(canvas, Mathf.Lerp(from, to, Mathf.Clamp01(progress01)));
    }

    static void Apply(LoadingCanvas canvas, float value)
    {
        // A lower value, such as a late Scene report after Model has reached 0.9, leaves the bar
        // where it was.
        _value = Mathf.Max(_value, value);
        canvas.SetSliderProgress(_value);
        canvas.SetTextProgress(Mathf.RoundToInt(_value * 100f) + "%");
    }
}
