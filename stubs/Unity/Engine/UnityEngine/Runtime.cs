// Stand-in for Unity's Debug (to standard output), Time, Application (folders under the working directory), Screen, Cursor: plain managed replacement.
using System;
using System.IO;
namespace UnityEngine
{
    public enum LogType { Error, Warning = 2, Log }
    public enum RuntimePlatform { OSXPlayer = 1, WindowsPlayer = 2, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13, WebGLPlayer = 17 }
    public enum CursorLockMode { None, Locked }
    public enum FullScreenMode { Windowed = 3 }

    public class UnityException : Exception { }

    public static class Debug
    {
        /// <summary>
        /// context is ignored, whereas Unity ties it to the console entry.
        /// </summary>
        static void Write(string kind, object message, Object context)
        {
            var line = kind + (message?.ToString() ?? "Null");
            lock (Console.Out) Console.Out.WriteLine(line);
        }
        public static void Log(object message) => Write("", message, null);
        public static void LogWarning(object message) => Write("Warning: ", message, null);
        public static void LogWarning(object message, Object context) => Write("Warning: ", message, context);
        public static void LogError(object message) => Write("Error: ", message, null);
        public static void LogError(object message, Object context) => Write("Error: ", message, context);
        public static void LogException(Exception exception) => Write("Exception: ", exception, null);
        public static void LogException(Exception exception, Object context) => Write("Exception: ", exception, context);
    }

    public static class Time
    {
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
        public static float unscaledTime { get; internal set; }
        public static float unscaledDeltaTime { get; internal set; }
        public static float timeScale { get; set; } = 1f;
        public static int frameCount { get; internal set; }
        /// <summary>
        /// Both realtime values repeat unscaledTime, so they stay fixed within a frame, unlike
        /// Unity's, which read the clock on each call.
        /// </summary>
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
        public static event Action<string> deepLinkActivated { add { } remove { } }
        public static bool isQuitRequested { get; private set; }
        public static void OpenURL(string url) => Debug.Log("OpenURL: " + url);
        public static int QuitExitCode { get; private set; }
        public static void Quit() => Quit(0);
        /// <summary>
        /// Does not end the process as Unity's player would; it records the exit code, passes
        /// OnApplicationQuit to MonoBehaviour.Broadcast and saves PlayerPrefs, and does so only
        /// once.
        /// </summary>
        public static void Quit(int exitCode)
        {
            if (isQuitRequested) return;
            isQuitRequested = true; QuitExitCode = exitCode;
            MonoBehaviour.Broadcast(m => m.OnApplicationQuit);
            PlayerPrefs.Save();
        }
    }

    public struct Resolution
    {
        public int width, height;
        public override string ToString() => $"{width} x {height}";
    }
    public struct DisplayInfo { public int width, height; }

    public static class Screen
    {
        public static int width { get; private set; } = 1920;
        public static int height { get; private set; } = 1080;
        public static bool fullScreen { get; set; }
        public static FullScreenMode fullScreenMode { get; set; } = FullScreenMode.Windowed;
        public static Resolution currentResolution => new() { width = width, height = height };
        public static DisplayInfo mainWindowDisplayInfo => new() { width = width, height = height };
        public static void SetResolution(int w, int h, FullScreenMode mode) { width = w; height = h; fullScreenMode = mode; fullScreen = mode != FullScreenMode.Windowed; }
    }

    public static class Cursor
    {
        public static CursorLockMode lockState { get; set; }
        public static bool visible { get; set; } = true;
        public static void SetCursor(Texture2D texture, Vector2 hotspot, CursorMode cursorMode) { }
    }
    public enum CursorMode { Auto }
}
