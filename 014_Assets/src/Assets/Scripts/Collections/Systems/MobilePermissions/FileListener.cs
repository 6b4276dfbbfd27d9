/*
 * Watches a text file under the app's persistent data path for launch commands written by another
 * process, and raises events for them on Unity's main thread. Init must run first: it resolves the
 * dispatcher, ensures the directory exists, empties or creates the file, and starts a
 * FileSystemWatcher filtered to that file name. Watcher callbacks arrive on a background thread,
 * read the whole file and pass non-blank text to ProcessIncomingText. That method parses the text
 * and enqueues the event invocations on the dispatcher.
 */
using System;
using System.IO;
using UnityEngine;

public class FileListener : MonoBehaviour, IServiceEntry
{
    private UnityMainThreadDispatcher _unityMainThreadDispatcher;
    private FileSystemWatcher _watcher;
    private string _sharedFilePath;
    private DateTime _lastReadTime = DateTime.MinValue;

    public event Action<string> OnMessageReceived;
    public event Action<ProjectLaunchCommand> OnLaunchCommandReceived;

    public void Init()
    {
        _unityMainThreadDispatcher = ServiceLocator.Resolve<UnityMainThreadDispatcher>();

        _sharedFilePath = GetSharedFilePath();
        var dir = Path.GetDirectoryName(_sharedFilePath);

        if (!Directory.Exists(dir))
        {
            Directory.CreateDirectory(dir);
        }

        if (File.Exists(_sharedFilePath))
        {
            // Truncating a leftover file discards commands from an earlier session before the
            // watcher starts.
            File.WriteAllText(_sharedFilePath, string.Empty);
        }
        else
        {
            // File.Create returns an open stream, and closing it releases the handle so later
            // writes and reads are not blocked.
            var stream = File.Create(_sharedFilePath, 1024, FileOptions.Asynchronous);
            stream.Close();
        }

        _watcher = new FileSystemWatcher(dir)
        {
            Filter = Path.GetFileName(_sharedFilePath),
            NotifyFilter = NotifyFilters.LastWrite | NotifyFilters.FileName,
            EnableRaisingEvents = true
        };

        _watcher.Changed += OnFileChanged;
        // Changed and Created share one handler, so a file that the writer deletes and recreates
        // is still picked up.
        _watcher.Created += OnFileChanged;

        Debug.Log("Watching for commands at: " + _sharedFilePath);
    }

    public static string GetSharedFilePath() =>
        Path.Combine(Application.persistentDataPath, "launcher_commands.txt");

    private void OnFileChanged(object sender, FileSystemEventArgs e)
    {
        if (e.ChangeType != WatcherChangeTypes.Changed &&
            e.ChangeType != WatcherChangeTypes.Created)
            return;

        try
        {
            var writeTime = File.GetLastWriteTime(e.FullPath);
            // A single write often raises several Changed events. Comparing last write times skips
            // repeats: a second event carrying the same timestamp is ignored.
            if (writeTime <= _lastReadTime)
                return;

            _lastReadTime = writeTime;

            string text;
            // FileShare.ReadWrite lets the read proceed while the writer still holds the file
            // open.
            using (var fs = new FileStream(e.FullPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (var reader = new StreamReader(fs))
            {
                text = reader.ReadToEnd();
            }

            if (!string.IsNullOrWhiteSpace(text))
            {
                Debug.Log("Received command: " + text);
                ProcessIncomingText(text);
            }
        }
        catch (Exception ex)
        {
            Debug.LogError("Error processing command file: " + ex.Message);
        }
    }

    private void ProcessIncomingText(string raw)
    {
        try
        {
            // Unparseable text, or a parse that reports success with a null command, is dropped
            // silently.
            if (!ProjectLaunchParser.TryParseFromRaw(raw, out var cmd) || cmd == null)
            {
                return;
            }

            // The lambda runs later, in the dispatcher's Update on the main thread. Subscribers
            // receive cmd.Clone(), and only LegacyProjectFocus with a non-blank ProjectId also
            // raises OnMessageReceived.
            _unityMainThreadDispatcher.Enqueue(() =>
            {
                OnLaunchCommandReceived?.Invoke(cmd.Clone());

                if (cmd.Mode == ProjectLaunchMode.LegacyProjectFocus && !string.IsNullOrWhiteSpace(cmd.ProjectId))
                {
                    OnMessageReceived?.Invoke(cmd.ProjectId);
                }
            });
        }
        catch (Exception ex)
        {
            Debug.LogError("Error parsing launch command: " + ex.Message);
        }
    }

    private void OnDestroy()
    {
        // The null-conditional call covers a component destroyed before Init ran.
        _watcher?.Dispose();
    }
}
