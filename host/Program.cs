using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Threading;
using DORVILIN.Backend.StandIn;
using TMPro;
using Unity.Entities;
using UnityEngine;
using UnityEngine.UI;

namespace DORVILIN.Host
{
    // Does what the Unity player does at launch: creates the worlds, opens the first scene and runs the frame loop.
    // Screen and input are typed commands: tree [PATH], click PATH, type PATH TEXT, key NAME, frames N, quit.
    public static class Program
    {
        public static int Main(string[] args)
        {
            UnitySynchronizationContext.InstallOnCurrentThread();
            using var backend = BackendServer.Start();
            // The first scene: a player build's first scene is named as the argument (LocalHub), the bootstrap scene by default.
            string firstScene = args.FirstOrDefault() ?? "Bootstrap";
            Start(backend.BaseUrl, firstScene);
            var lines = new BlockingCollection<string>();
            new Thread(() => { string l; while ((l = Console.ReadLine()) != null) lines.Add(l); lines.CompleteAdding(); }) { IsBackground = true }.Start();
            // Input meets the hub: frames run (in real time) until the start is through and the hub's first answers are in.
            var started = Stopwatch.StartNew();
            while (!Application.isQuitRequested && firstScene == "Bootstrap" && !IsStarted() && started.ElapsedMilliseconds < 30000) Frame();
            for (int i = 0; i < 60 && !Application.isQuitRequested; i++) Frame();
            while (!Application.isQuitRequested)
            {
                if (lines.TryTake(out var line))
                {
                    try { Console.Write(Run(line.Trim())); }
                    catch (Exception e) { Console.WriteLine("error: " + e.Message); }
                }
                else if (lines.IsCompleted) break;
                else Frame();
            }
            if (!Application.isQuitRequested) Application.Quit();
            return Application.QuitExitCode;
        }

        static bool IsStarted() => ServiceLocator.TryResolve(out AppStateMachine machine) && machine.CurrentState is IdleState;

        static void Frame()
        {
            EngineLoop.Frame();
            Thread.Sleep((int)(EngineLoop.FixedStep * 1000));
        }

        // The player's launch: worlds through the project's bootstrap, then the first scene and its first frame.
        public static void Start(string apiUrl, string firstScene = "Bootstrap")
        {
            Application.StandInPlatform = RuntimePlatform.WindowsPlayer;
            Scenes.Register(apiUrl);
            DefaultWorldInitialization.Initialize("Default World", false);
            UnityEngine.SceneManagement.SceneManager.LoadScene(firstScene);
            EngineLoop.Frame();
        }

        public static string Run(string command)
        {
            var parts = command.Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length == 0) return "";
            string arg = parts.Length > 1 ? parts[1] : "";
            switch (parts[0])
            {
                case "tree": return Tree(arg);
                case "frames": Frames(int.Parse(arg)); return "";
                case "click": Click(Find(arg)); Frames(1); return "";
                case "type":
                    var p = arg.Split(' ', 2);
                    var input = Find(p[0]).GetComponent<TMP_InputField>();
                    input.ActivateInputField();
                    input.text = p.Length > 1 ? p[1] : "";
                    input.DeactivateInputField();
                    Frames(1);
                    return "";
                case "key": Input.StandInPressKey(Enum.Parse<KeyCode>(arg, true)); Frames(1); return "";
                case "quit": Application.Quit(); return "";
                default: return "unknown command: " + parts[0] + "\n";
            }
        }

        public static void Frames(int count)
        {
            for (int i = 0; i < count && !Application.isQuitRequested; i++) EngineLoop.Frame();
        }

        static GameObject Find(string path)
        {
            foreach (var root in Roots())
            {
                if (root.name == path) return root;
                if (path.StartsWith(root.name + "/"))
                {
                    var t = root.transform.Find(path.Substring(root.name.Length + 1));
                    if (t != null) return t.gameObject;
                }
            }
            throw new ArgumentException("no object at " + path);
        }

        static void Click(GameObject go)
        {
            if (go.TryGetComponent(out Button button)) { if (button.IsActive() && button.IsInteractable()) button.onClick.Invoke(); }
            else if (go.TryGetComponent(out Toggle toggle)) toggle.isOn = !toggle.isOn;
            else throw new ArgumentException(go.name + " is not clickable");
        }

        static GameObject[] Roots() =>
            UnityEngine.Object.FindObjectsByType<Transform>(FindObjectsInactive.Include, FindObjectsSortMode.None)
                .Where(t => t.parent == null).Select(t => t.gameObject).ToArray();

        static string Tree(string path)
        {
            var sb = new StringBuilder();
            foreach (var go in path.Length > 0 ? new[] { Find(path) } : Roots()) Print(go.transform, 0, sb);
            return sb.ToString();
        }

        static void Print(Transform t, int depth, StringBuilder sb)
        {
            var go = t.gameObject;
            sb.Append(' ', depth * 2).Append(go.name);
            if (!go.activeSelf) sb.Append(" (inactive)");
            if (go.TryGetComponent(out Button _)) sb.Append(" [button]");
            if (go.TryGetComponent(out Toggle toggle)) sb.Append(" [toggle ").Append(toggle.isOn).Append(']');
            if (go.TryGetComponent(out Slider slider)) sb.Append(" [slider ").Append(slider.value).Append(']');
            if (go.TryGetComponent(out TMP_InputField field)) sb.Append(" [input \"").Append(field.text).Append("\"]");
            else if (go.TryGetComponent(out TMP_Text text) && !string.IsNullOrEmpty(text.text)) sb.Append(" \"").Append(text.text).Append('"');
            if (go.TryGetComponent(out TMP_Dropdown dropdown) && dropdown.options.Count > dropdown.value) sb.Append(" [dropdown ").Append(dropdown.options[dropdown.value].text).Append(']');
            sb.Append('\n');
            for (int i = 0; i < t.childCount; i++) Print(t.GetChild(i), depth + 1, sb);
        }
    }
}
