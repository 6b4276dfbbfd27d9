// Stand-in for Unity's Debug (to standard output), Time, Application (folders under the working directory), Screen, Cursor: plain managed replacement.
using System;
using System.Collections.Generic;
using System.IO;
namespace UnityEngine
{
    public enum LogType { Error, Assert, Warning, Log, Exception }
    public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13, LinuxEditor = 16, WebGLPlayer = 17 }
    public enum CursorLockMode { None, Locked, Confined }
    public enum FullScreenMode { ExclusiveFullScreen, FullScreenWindow, MaximizedWindow, Windowed }

    public class UnityException : Exception { public UnityException() { } public UnityException(string message) : base(message) { } }

    public static class Debug
    {
        static void Write(string kind, object message, Object context)
        {
            var line = kind + (message?.ToString() ?? "Null");
            lock (Console.Out) Console.Out.WriteLine(line);
        }
        public static void Log(object message) => Write("", message, null);
        public static void Log(object message, Object context) => Write("", message, context);
        public static void LogWarning(object message) => Write("Warning: ", message, null);
        public static void LogWarning(object message, Object context) => Write("Warning: ", message, context);
        public static void LogError(object message) => Write("Error: ", message, null);
        public static void LogError(object message, Object context) => Write("Error: ", message, context);
        public static void LogException(Exception exception) => Write("Exception: ", exception, null);
        public static void LogException(Exception exception, Object context) => Write("Exception: ", exception, context);
        public static void Assert(bool condition) { if (!condition) Write("Assertion failed", "", null); }
        public static void Assert(bool condition, object message) { if (!condition) Write("Assertion failed: ", message, null); }
    }

    public static class Time
    {
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
        public static float unscaledTime { get; internal set; }
        public static float unscaledDeltaTime { get; internal set; }
        public static float timeScale { get; set; } = 1f;
        public static int frameCount { get; internal set; }
        public static float realtimeSinceStartup => unscaledTime;
        public static double realtimeSinceStartupAsDouble => unscaledTime;
    }

    public static class Application
    {
        static string Dir(string n) { var p = Path.Combine(Directory.GetCurrentDirectory(), "UnityData", n); Directory.CreateDirectory(p); return p; }
        public static string persistentDataPath => Dir("persistent");
        public static RuntimePlatform StandInPlatform = RuntimePlatform.LinuxPlayer;
        public static RuntimePlatform platform => StandInPlatform;
        public static bool isPlaying => true;
        public static bool isMobilePlatform => platform == RuntimePlatform.Android || platform == RuntimePlatform.IPhonePlayer;
        public static bool isFocused => true;
        public static bool runInBackground { get; set; }
        public static int targetFrameRate { get; set; } = -1;
        public static string version { get; set; } = "1.0";
        public static string absoluteURL { get; set; } = "";
        public static event Action<string> deepLinkActivated;
        public static bool isQuitRequested { get; private set; }
        public static readonly List<string> OpenedURLs = new();
        public static void OpenURL(string url) { OpenedURLs.Add(url); Debug.Log("OpenURL: " + url); }
        public static int QuitExitCode { get; private set; }
        public static void Quit() => Quit(0);
        public static void Quit(int exitCode)
        {
            if (isQuitRequested) return;
            isQuitRequested = true; QuitExitCode = exitCode;
            MonoBehaviour.Broadcast(m => m.OnApplicationQuit);
            PlayerPrefs.Save();
        }
        public static void StandInDeepLink(string url) { absoluteURL = url; deepLinkActivated?.Invoke(url); }
    }

    public struct Resolution
    {
        public int width, height;
        public override string ToString() => $"{width} x {height}";
    }
    public struct DisplayInfo { public int width, height; public string name; }

    public static class Screen
    {
        public static int width { get; private set; } = 1920;
        public static int height { get; private set; } = 1080;
        public static bool fullScreen { get; set; }
        public static FullScreenMode fullScreenMode { get; set; } = FullScreenMode.Windowed;
        public static Rect safeArea => new(0, 0, width, height);
        public static Resolution currentResolution => new() { width = width, height = height };
        public static DisplayInfo mainWindowDisplayInfo => new() { width = width, height = height, name = "StandIn" };
        public static void SetResolution(int w, int h, FullScreenMode mode) { width = w; height = h; fullScreenMode = mode; fullScreen = mode != FullScreenMode.Windowed; }
        public static void SetResolution(int w, int h, bool full) => SetResolution(w, h, full ? FullScreenMode.FullScreenWindow : FullScreenMode.Windowed);
    }

    public static class Cursor
    {
        public static CursorLockMode lockState { get; set; }
        public static bool visible { get; set; } = true;
        public static Texture2D StandInTexture { get; private set; }
        public static void SetCursor(Texture2D texture, Vector2 hotspot, CursorMode cursorMode) => StandInTexture = texture;
    }
    public enum CursorMode { Auto, ForceSoftware }
}
