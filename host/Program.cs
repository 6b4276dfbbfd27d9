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
    // Screen and input are typed commands: tree [PATH] (a path: its position too, and a camera's rotation; no path: the worlds' connections too), click PATH, type PATH TEXT, set PATH VALUE, key NAME[+NAME…] [FRAMES], mouse X Y [KEY…], pick PATH[;PATH…], frames N, quit.
    // A path segment NAME#N is the Nth object of that name among its siblings (tree shows the index where names repeat).
    public static class Program
    {
        public static int Main(string[] args)
        {
            using var backend = BackendServer.Start();
            // The first scene: a player build's first scene is named as the argument (LocalHub), the bootstrap scene by default;
            // options (--projectId …) are the launch command the game reads itself.
            string firstScene = args.Length > 0 && !args[0].StartsWith("-") ? args[0] : "Bootstrap";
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
            UnitySynchronizationContext.InstallOnCurrentThread();
            Application.StandInPlatform = RuntimePlatform.WindowsPlayer;
            Scenes.Register(apiUrl);
            DefaultWorldInitialization.Initialize("Default World", false);
            UnityEngine.SceneManagement.SceneManager.LoadScene(firstScene);
            EngineLoop.Frame();
        }

        public static string Run(string command)
        {
            UnitySynchronizationContext.InstallOnCurrentThread();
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
                case "set":
                    var v = arg.Split(' ', 2);
                    var target = Find(v[0]);
                    if (target.TryGetComponent(out Slider slider)) slider.value = float.Parse(v[1], System.Globalization.CultureInfo.InvariantCulture);
                    else if (target.TryGetComponent(out TMP_Dropdown dropdown)) dropdown.value = int.Parse(v[1]);
                    else throw new ArgumentException(target.name + " is neither a slider nor a dropdown");
                    Frames(1);
                    return "";
                case "key":
                    // Keys joined by '+' are held together; a count holds them for that many frames.
                    var k = arg.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                    var keys = k[0].Split('+').Select(n => Enum.Parse<KeyCode>(n, true)).ToArray();
                    for (int i = k.Length > 1 ? int.Parse(k[1]) : 1; i > 0; i--) { foreach (var key in keys) Input.StandInPressKey(key); Frames(1); }
                    Frames(1); // released, so that the next key command is a new press
                    return "";
                case "mouse": // the pointer to screen point X Y, holding the keys named after it (Mouse0 …) until a later mouse command without them
                    var m = arg.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                    var xy = m.Take(2).Select(n => float.Parse(n, System.Globalization.CultureInfo.InvariantCulture)).ToArray();
                    Input.StandInMouse(new Vector2(xy[0], xy[1]), m.Skip(2).Select(n => Enum.Parse<KeyCode>(n, true)).ToArray());
                    Frames(1);
                    return "";
                case "pick": TriLibCore.SFB.StandaloneFileBrowser.StandInPick(arg.Split(';', StringSplitOptions.RemoveEmptyEntries)); return "";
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
            var level = Roots().Select(r => r.transform).ToList();
            Transform found = null;
            foreach (var segment in path.Split('/'))
            {
                int hash = segment.LastIndexOf('#');
                bool indexed = hash > 0 && int.TryParse(segment.Substring(hash + 1), out _);
                string name = indexed ? segment.Substring(0, hash) : segment;
                found = level.Where(t => t.name == name).ElementAtOrDefault(indexed ? int.Parse(segment.Substring(hash + 1)) - 1 : 0);
                if (found == null) throw new ArgumentException("no object at " + path);
                level = Children(found);
            }
            return found.gameObject;
        }

        static void Click(GameObject go)
        {
            if (go.TryGetComponent(out Button button)) { if (button.IsActive() && button.IsInteractable()) button.onClick.Invoke(); }
            else if (go.TryGetComponent(out Toggle toggle)) toggle.isOn = !toggle.isOn;
            else throw new ArgumentException(go.name + " is not clickable");
        }

        static System.Collections.Generic.List<Transform> Children(Transform t) => Enumerable.Range(0, t.childCount).Select(t.GetChild).ToList();

        static GameObject[] Roots() =>
            UnityEngine.Object.FindObjectsByType<Transform>(FindObjectsInactive.Include, FindObjectsSortMode.None)
                .Where(t => t.parent == null).Select(t => t.gameObject).ToArray();

        static string Tree(string path)
        {
            var sb = new StringBuilder();
            if (path.Length > 0)
            {
                // With a path, that object, and where it stands in the world; a camera, where it looks too (with no screen, the pose a click is aimed from).
                var go = Find(path);
                Print(go.transform, 0, sb, " @ " + go.transform.position + (go.TryGetComponent(out Camera _) ? " rotation " + go.transform.eulerAngles : ""));
                return sb.ToString();
            }
            var roots = Roots().Select(r => r.transform).ToList();
            foreach (var root in roots) Print(root, 0, sb, Index(root, roots));
            // The worlds too (as the editor's Entities and NetCode windows show them): each world's network connections.
            foreach (var world in World.All)
            {
                using var query = world.EntityManager.CreateEntityQuery(typeof(Unity.NetCode.NetworkStreamConnection));
                var states = query.ToComponentDataArray<Unity.NetCode.NetworkStreamConnection>(Unity.Collections.Allocator.Temp).ToArray().Select(c => "connection " + c.CurrentState);
                sb.Append("[world] ").Append(world.Name).Append(": ").Append(string.Join(", ", states.DefaultIfEmpty("no connection"))).Append('\n');
            }
            return sb.ToString();
        }

        // "#N" after a name that its siblings share, N counting from 1.
        static string Index(Transform t, System.Collections.Generic.IEnumerable<Transform> siblings)
        {
            var same = siblings.Where(s => s.name == t.name).ToList();
            return same.Count > 1 ? "#" + (same.IndexOf(t) + 1) : "";
        }

        static void Print(Transform t, int depth, StringBuilder sb, string suffix)
        {
            var go = t.gameObject;
            sb.Append(' ', depth * 2).Append(go.name).Append(suffix);
            if (!go.activeSelf) sb.Append(" (inactive)");
            if (go.TryGetComponent(out Button _)) sb.Append(" [button]");
            if (go.TryGetComponent(out Toggle toggle)) sb.Append(" [toggle ").Append(toggle.isOn).Append(']');
            if (go.TryGetComponent(out Slider slider)) sb.Append(" [slider ").Append(slider.value).Append(']');
            if (go.TryGetComponent(out TMP_InputField field)) sb.Append(" [input \"").Append(field.text).Append("\"]");
            else if (go.TryGetComponent(out TMP_Text text) && !string.IsNullOrEmpty(text.text)) sb.Append(" \"").Append(text.text).Append('"');
            if (go.TryGetComponent(out Image image) && image.sprite != null && !string.IsNullOrEmpty(image.sprite.name)) sb.Append(" [sprite ").Append(image.sprite.name).Append(']');
            if (go.TryGetComponent(out TMP_Dropdown dropdown) && dropdown.options.Count > dropdown.value) sb.Append(" [dropdown ").Append(dropdown.options[dropdown.value].text).Append(']');
            sb.Append('\n');
            var children = Children(t);
            foreach (var child in children) Print(child, depth + 1, sb, Index(child, children));
        }
    }
}
