// Stand-in for Unity's UnityEngine.Networking (UnityWebRequest, download/upload handlers, UnityWebRequestTexture): real HTTP over HttpClient on a worker, completed on the frame loop.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        public UnityWebRequest webRequest { get; internal set; }
    }

    public class UnityWebRequest : IDisposable
    {
        /// <summary>
        /// This stub has no InProgress (0), so `result` reads as an unnamed 0 until the request
        /// finishes, unlike Unity, where that value is named InProgress.
        /// </summary>
        public enum Result { Success = 1, ConnectionError, ProtocolError, DataProcessingError }
        internal const string kHttpVerbGET = "GET";

        static readonly HttpClient http = new() { Timeout = Timeout.InfiniteTimeSpan };
        static readonly List<UnityWebRequest> running = new();
        static bool hooked;

        readonly Dictionary<string, string> headers = new(StringComparer.OrdinalIgnoreCase);
        readonly CancellationTokenSource cancel = new();
        UnityWebRequestAsyncOperation op;
        volatile bool finished, aborted;
        string pendingError; Result pendingResult;
        long total = -1, received;

        public UnityWebRequest(string url, string method) { this.url = url; this.method = method; }
        public UnityWebRequest(string url, string method, DownloadHandler downloadHandler, UploadHandler uploadHandler) : this(url, method) { this.downloadHandler = downloadHandler; this.uploadHandler = uploadHandler; }
        public static UnityWebRequest Get(string uri) => new(uri, kHttpVerbGET, new DownloadHandlerBuffer(), null);

        public string url { get; set; }
        public string method { get; set; } = kHttpVerbGET;
        public int timeout { get; set; }
        public DownloadHandler downloadHandler { get; set; }
        public UploadHandler uploadHandler { get; set; }
        public long responseCode { get; private set; }
        public string error { get; private set; }
        public Result result { get; private set; }
        public bool isDone { get; private set; }
        public ulong downloadedBytes => (ulong)Interlocked.Read(ref received);
        public float downloadProgress => isDone ? 1f : total > 0 ? (float)Interlocked.Read(ref received) / total : received > 0 ? 0.5f : 0f;

        public void SetRequestHeader(string name, string value) => headers[name] = value;

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            if (op != null) throw new InvalidOperationException("UnityWebRequest has already been sent; its field cannot be changed");
            op = new UnityWebRequestAsyncOperation { webRequest = this };
            lock (running)
            {
                running.Add(this);
                if (!hooked) { hooked = true; EngineLoop.AfterLateUpdate += Poll; }
            }
            if (timeout > 0) cancel.CancelAfter(TimeSpan.FromSeconds(timeout));
            Task.Run(Run);
            return op;
        }

        async Task Run()
        {
            try
            {
                var uri = new Uri(url);
                if (uri.IsFile)
                {
                    if (!File.Exists(uri.LocalPath)) { Fail(Result.ConnectionError, "Cannot connect to destination host"); return; }
                    var bytes = await File.ReadAllBytesAsync(uri.LocalPath, cancel.Token);
                    total = bytes.Length; responseCode = 0;
                    downloadHandler?.Receive(bytes, bytes.Length);
                    Interlocked.Add(ref received, bytes.Length);
                    Fail(Result.Success, null);
                    return;
                }
                using var msg = new HttpRequestMessage(new HttpMethod(method), uri);
                if (uploadHandler != null) msg.Content = new ByteArrayContent(uploadHandler.data ?? Array.Empty<byte>());
                foreach (var h in headers)
                    if (!msg.Headers.TryAddWithoutValidation(h.Key, h.Value) && msg.Content != null) { msg.Content.Headers.Remove(h.Key); msg.Content.Headers.TryAddWithoutValidation(h.Key, h.Value); }
                if (msg.Content != null && msg.Content.Headers.ContentType == null && uploadHandler.contentType != null) msg.Content.Headers.TryAddWithoutValidation("Content-Type", uploadHandler.contentType);
                using var resp = await http.SendAsync(msg, HttpCompletionOption.ResponseHeadersRead, cancel.Token);
                responseCode = (long)resp.StatusCode;
                total = resp.Content.Headers.ContentLength ?? -1;
                using var stream = await resp.Content.ReadAsStreamAsync(cancel.Token);
                var buf = new byte[81920];
                int n;
                while ((n = await stream.ReadAsync(buf, cancel.Token)) > 0)
                {
                    downloadHandler?.Receive(buf, n);
                    Interlocked.Add(ref received, n);
                }
                if ((int)resp.StatusCode >= 400) Fail(Result.ProtocolError, $"HTTP/{resp.Version.Major}.{resp.Version.Minor} {(int)resp.StatusCode} {resp.ReasonPhrase}");
                else Fail(Result.Success, null);
            }
            catch (OperationCanceledException) { Fail(Result.ConnectionError, aborted ? "Request aborted" : "Request timeout"); }
            catch (HttpRequestException) { Fail(Result.ConnectionError, "Cannot connect to destination host"); }
            catch (Exception e) { Fail(Result.DataProcessingError, e.Message); }
        }

        void Fail(Result r, string e) { pendingResult = r; pendingError = e; finished = true; }

        static void Poll()
        {
            UnityWebRequest[] list;
            lock (running) list = running.ToArray();
            foreach (var w in list)
            {
                if (!w.finished) continue;
                lock (running) running.Remove(w);
                w.downloadHandler?.Finish(w.pendingResult == Result.Success && !w.aborted);
                w.result = w.pendingResult; w.error = w.pendingError; w.isDone = true;
                w.op.Complete();
            }
        }

        public void Abort() { if (isDone || aborted) return; aborted = true; cancel.Cancel(); }

        public void Dispose()
        {
            if (op != null && !finished) Abort();
            downloadHandler?.Dispose();
            uploadHandler?.Dispose();
        }
    }

    public abstract class DownloadHandler : IDisposable
    {
        public virtual byte[] data => null;
        public virtual string text { get { var d = data; return d == null ? null : Encoding.UTF8.GetString(d); } }
        internal abstract void Receive(byte[] buffer, int length);
        internal virtual void Finish(bool ok) { }
        public virtual void Dispose() { }
    }

    public class DownloadHandlerBuffer : DownloadHandler
    {
        readonly MemoryStream buffer = new();
        public override byte[] data { get { lock (buffer) return buffer.ToArray(); } }
        internal override void Receive(byte[] b, int n) { lock (buffer) buffer.Write(b, 0, n); }
    }

    public sealed class DownloadHandlerFile : DownloadHandler
    {
        readonly string path; readonly bool append;
        FileStream file;
        public bool removeFileOnAbort { get; set; }
        public DownloadHandlerFile(string path, bool append) { this.path = path; this.append = append; }
        internal override void Receive(byte[] b, int n)
        {
            if (file == null)
            {
                var dir = Path.GetDirectoryName(Path.GetFullPath(path));
                if (!string.IsNullOrEmpty(dir)) Directory.CreateDirectory(dir);
                file = new FileStream(path, append ? FileMode.Append : FileMode.Create, FileAccess.Write);
            }
            file.Write(b, 0, n);
        }
        internal override void Finish(bool ok)
        {
            file?.Dispose(); file = null;
            if (!ok && removeFileOnAbort && File.Exists(path)) File.Delete(path);
        }
        public override void Dispose() { file?.Dispose(); file = null; }
    }

    public sealed class DownloadHandlerTexture : DownloadHandlerBuffer
    {
        Texture2D tex;
        /// <summary>
        /// The readable flag is ignored in this stub; in Unity, false leaves the loaded texture's
        /// pixel data unreadable from script.
        /// </summary>
        public DownloadHandlerTexture(bool readable) { }
        public Texture2D texture
        {
            get
            {
                if (tex != null) return tex;
                var t = new Texture2D(2, 2, TextureFormat.RGBA32, false);
                return tex = t.LoadImage(data) ? t : null;
            }
        }
        public static Texture2D GetContent(UnityWebRequest www) => (www.downloadHandler as DownloadHandlerTexture)?.texture;
    }

    public abstract class UploadHandler : IDisposable
    {
        public byte[] data { get; protected set; }
        public string contentType { get; set; }
        public virtual void Dispose() { }
    }

    public sealed class UploadHandlerRaw : UploadHandler
    {
        public UploadHandlerRaw(byte[] data) { this.data = data; }
    }

    public static class UnityWebRequestTexture
    {
        public static UnityWebRequest GetTexture(string uri) => new(uri, UnityWebRequest.kHttpVerbGET, new DownloadHandlerTexture(true), null);
    }
}
