using System.IO;
using System.Threading;
using Cysharp.Threading.Tasks;
using TriLibCore.SFB;
using UnityEngine;

// Bridges URL and byte loads into the editor's import pipeline.
//
// LoadModelFromUrl fetches the bytes through the progressive web fetch, then hands them to
// ImportDropped as a stream - the same input the drag-and-drop path produces. Everything
// downstream is the shared import path.
public class CompactLoadBridge : MonoBehaviour
{
    [SerializeField] RuntimeModelIo _editor;
    [SerializeField] CompactSession _session;
    CancellationTokenSource _cts;

    void OnEnable()
    {
        if (_editor == null) _editor = EditorServices.Get<RuntimeModelIo>();
        if (_session == null) _session = EditorServices.Get<CompactSession>();
    }

    void OnDisable()
    {
        if (_cts != null)
        {
            _cts.Cancel();
            _cts.Dispose();
            _cts = null;
        }
    }

    public void LoadModelFromUrl(string url) => LoadFromUrlAsync(url).Forget();

    async UniTaskVoid LoadFromUrlAsync(string url)
    {
        if (string.IsNullOrWhiteSpace(url) || _editor == null) return;

        // Only the latest URL load runs; the previous fetch is cancelled and its token source
        // disposed.
        if (_cts != null) { _cts.Cancel(); _cts.Dispose(); }
        _cts = new CancellationTokenSource();

        try
        {
            Status(ModelViewLocalization.Get("model_editor.compact.loading", "Loading model…"));
            byte[] bytes = await ProgressiveFetch.FetchAsync(url, _cts.Token);
            // An empty or null body counts as a failed load, not a cancellation.
            if (bytes == null || bytes.Length == 0) { Status(ModelViewLocalization.Get("model_editor.compact.load_failed", "Could not load the model.")); return; }
            await ReplaceWithAsync(bytes, NameFromUrl(url));
        }
        catch (System.OperationCanceledException) { /* a newer load or a disable cancelled this one */ }
        catch (System.Exception ex)
        {
            Debug.LogWarning($"[Compact] load failed: {ex.Message}"); Status(ModelViewLocalization.Get("model_editor.compact.load_failed", "Could not load the model."));
        }
    }

    // Tells the session a new file is loading, then queues the bytes as a dropped file, retrying
    // each frame while the import is not accepted. Returns once the import has been queued.
    public async Cysharp.Threading.Tasks.UniTask ReplaceWithAsync(byte[] bytes, string fileName)
    {
        if (_editor == null || bytes == null || bytes.Length == 0) return;
        // The session hears the name before the import is queued, with the extension cut off.
        if (_session != null) _session.OnModelLoaded(StripExtension(fileName));

        var items = new System.Collections.Generic.List<ItemWithStream>
        {
            new ItemWithStream
            {
                // Without a file name the stream is imported under the name "model.glb".
                Name = string.IsNullOrEmpty(fileName) ? "model.glb" : fileName,
                Stream = new MemoryStream(bytes),
            },
        };

        // ImportDropped returns false while it cannot take the file; the same item list is offered
        // again on each frame until it is accepted.
        while (!_editor.ImportDropped(items, ModelImportMode.Default))
            await Cysharp.Threading.Tasks.UniTask.Yield();
    }

    // A dropped file is imported by the drag-and-drop pipeline itself; only the session needs its name.
    public void OnModelDropped(string fileName)
    {
        if (_session != null) _session.OnModelLoaded(StripExtension(fileName));
    }

    static string NameFromUrl(string url)
    {
        if (string.IsNullOrEmpty(url)) return null;
        // The query is dropped first. Example: ".../models/chair.glb?v=2" gives "chair.glb". With
        // a trailing slash the whole query-less URL is returned.
        int q = url.IndexOf('?');
        if (q >= 0) url = url.Substring(0, q);
        int slash = url.LastIndexOf('/');
        return slash >= 0 && slash < url.Length - 1 ? url.Substring(slash + 1) : url;
    }

    // Extension-less basename.
    static string StripExtension(string fileName)
    {
        if (string.IsNullOrEmpty(fileName)) return null;
        int dot = fileName.LastIndexOf('.');
        // Requires dot > 0, so a leading-dot name such as ".glb" is kept whole. "a.b.glb" gives
        // "a.b".
        return dot > 0 ? fileName.Substring(0, dot) : fileName;
    }

    void Status(string message) { if (_editor != null) _editor.SetStatusMessage(message); }
}
