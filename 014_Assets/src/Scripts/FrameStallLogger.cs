/*
 * Detects frames where at least 2.5 seconds of real time passed since the previous one and logs
 * each with per-scene and overall stall statistics plus the latest breadcrumbs. Breadcrumbs are
 * short timestamped messages kept in a static ring of 16 and written through Record from anywhere
 * while logging is enabled. EnsureExists creates or destroys a single persistent instance. Pause,
 * focus loss and scene switches reset the timing baseline, so time spent paused or unfocused is
 * not counted as a stall.
 */
using System;
using UnityEngine;
using UnityEngine.SceneManagement;

public class FrameStallLogger : MonoBehaviour
{
    private const string ObjectName = "FrameStallLogger";
    private const float StallSeconds = 2.5f;
    private const int BreadcrumbCapacity = 16;

    /// <summary>
    /// Static, so breadcrumbs survive the instance being destroyed and recreated, while the stall
    /// counters, as instance fields, start again at zero.
    /// </summary>
    private static readonly string[] Breadcrumbs = new string[BreadcrumbCapacity];
    private bool _wasApplicationFocused = true;

    private static FrameStallLogger _instance;
    private static bool _enabled;
    private static int _breadcrumbIndex;
    private static int _breadcrumbCount;
    private float _lastRealtime;
    private float _sceneEnterRealtime;
    private int _totalStallCount;
    private int _sceneStallCount;
    private float _totalStallSeconds;
    private float _sceneStallSeconds;
    private float _maxStallSeconds;
    private bool _isApplicationPaused;

    public static void EnsureExists(bool enabled)
    {
        _enabled = enabled;
        if (!_enabled)
        {
            if (_instance != null)
            {
                Destroy(_instance.gameObject);
                _instance = null;
            }

            return;
        }

        if (_instance != null)
            return;

        var go = new GameObject(ObjectName);
        DontDestroyOnLoad(go);
        _instance = go.AddComponent<FrameStallLogger>();
    }

    public static bool Enabled => _enabled;

    /// <summary>
    /// The message delegate runs only while logging is enabled, so callers skip building strings
    /// otherwise.
    /// </summary>
    public static void Record(Func<string> message)
    {
        if (!_enabled || message == null)
            return;

        Record(message());
    }

    public static void Record(string message)
    {
        if (!_enabled)
            return;

        if (string.IsNullOrWhiteSpace(message))
            return;

        Breadcrumbs[_breadcrumbIndex] = $"{Time.realtimeSinceStartup:0.00}s f{Time.frameCount} {message}";
        // The write index wraps at 16 and the count caps at 16, so the oldest entry is overwritten
        // once the ring is full.
        _breadcrumbIndex = (_breadcrumbIndex + 1) % BreadcrumbCapacity;
        _breadcrumbCount = Mathf.Min(_breadcrumbCount + 1, BreadcrumbCapacity);
    }

    private void Awake()
    {
        // An instance created by other means while one already exists destroys itself.
        if (_instance != null && _instance != this)
        {
            Destroy(gameObject);
            return;
        }

        _instance = this;
        _lastRealtime = Time.realtimeSinceStartup;
        _sceneEnterRealtime = _lastRealtime;
        SceneManager.activeSceneChanged += OnActiveSceneChanged;
    }

    private void OnDestroy()
    {
        if (_instance == this)
            _instance = null;

        SceneManager.activeSceneChanged -= OnActiveSceneChanged;
    }

    private void Update()
    {
        var now = Time.realtimeSinceStartup;
        if (_isApplicationPaused || !Application.isFocused)
        {
            _wasApplicationFocused = false;
            _lastRealtime = now;
            return;
        }

        // The first focused frame after a pause or focus loss only resets the baseline and leaves
        // a FocusResume breadcrumb, so the time away is never measured as a stall.
        if (!_wasApplicationFocused)
        {
            _wasApplicationFocused = true;
            _lastRealtime = now;
            Record("FocusResume");
            return;
        }

        var delta = now - _lastRealtime;
        _lastRealtime = now;

        if (delta < StallSeconds)
            return;

        _totalStallCount++;
        _sceneStallCount++;
        _totalStallSeconds += delta;
        _sceneStallSeconds += delta;
        _maxStallSeconds = Mathf.Max(_maxStallSeconds, delta);

        var sceneName = SceneManager.GetActiveScene().name;
        var sceneAge = now - _sceneEnterRealtime;
        LogStall(delta, sceneName, sceneAge);
    }

    private void LogStall(float delta, string sceneName, float sceneAge)
    {
        Debug.LogWarning(
            $"[FrameStall] Stall={delta:0.00}s Scene={sceneName} SceneCount={_sceneStallCount} SceneTotal={_sceneStallSeconds:0.00}s SceneAge={sceneAge:0.00}s TotalCount={_totalStallCount} Total={_totalStallSeconds:0.00}s Max={_maxStallSeconds:0.00}s Frame={Time.frameCount} Last={GetBreadcrumbSummary()}"
        );
    }

    private void OnActiveSceneChanged(Scene previous, Scene current)
    {
        if (_sceneStallCount > 0)
        {
            Debug.LogWarning(
                $"[FrameStallSummary] Scene={previous.name} Count={_sceneStallCount} Total={_sceneStallSeconds:0.00}s"
            );
        }

        // Per-scene counters restart here; the total counters keep running.
        _sceneStallCount = 0;
        _sceneStallSeconds = 0f;
        _sceneEnterRealtime = Time.realtimeSinceStartup;
        _lastRealtime = _sceneEnterRealtime;
        Record($"SceneChanged {previous.name}->{current.name}");
    }

    private void OnApplicationFocus(bool hasFocus)
    {
        Record(hasFocus ? "ApplicationFocusGained" : "ApplicationFocusLost");
        _wasApplicationFocused = hasFocus;
        _lastRealtime = Time.realtimeSinceStartup;
    }

    private void OnApplicationPause(bool pauseStatus)
    {
        Record(pauseStatus ? "ApplicationPaused" : "ApplicationResumed");
        _isApplicationPaused = pauseStatus;
        // While paused, or when resumed without focus, the next focused frame is treated as a
        // resume.
        _wasApplicationFocused = !pauseStatus && Application.isFocused;
        _lastRealtime = Time.realtimeSinceStartup;
    }

    private string GetBreadcrumbSummary()
    {
        if (_breadcrumbCount == 0)
            return "<none>";

        var entries = new string[_breadcrumbCount];
        // Finds the oldest entry. After 20 records the index is 4 and the count 16, so start is (4
        // - 16 + 16) % 16 = 4, and entries are joined oldest first.
        var startIndex = (_breadcrumbIndex - _breadcrumbCount + BreadcrumbCapacity) % BreadcrumbCapacity;
        for (var i = 0; i < _breadcrumbCount; i++)
        {
            var index = (startIndex + i) % BreadcrumbCapacity;
            entries[i] = Breadcrumbs[index];
        }

        return string.Join(" | ", entries);
    }
}
