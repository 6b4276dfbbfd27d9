// Stand-in for the project's web backend (a game server, not rebuilt): serves seeded projects, models, client info and files on 127.0.0.1; keeps posted rooms in memory.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;

namespace DORVILIN.Backend.StandIn
{
    public sealed class BackendServer : IDisposable
    {
        const string Api = "metaverse/api/";
        static readonly JsonSerializerOptions Json = new() { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
        HttpListener _http;
        readonly string _dir;
        readonly JsonArray _projects, _models, _clients;
        readonly Dictionary<string, JsonObject> _rooms = new();
        readonly object _lock = new();

        public string RootUrl { get; private set; }
        public string BaseUrl => RootUrl + Api;

        public static BackendServer Start(string seedFolder = null) => new(seedFolder ?? Path.Combine(AppContext.BaseDirectory, "Seed"));

        BackendServer(string seed)
        {
            _dir = Path.GetFullPath(seed);
            for (int i = 0; _http == null; i++)
            {
                var t = new TcpListener(IPAddress.Loopback, 0);
                t.Start();
                RootUrl = $"http://127.0.0.1:{((IPEndPoint)t.LocalEndpoint).Port}/";
                t.Stop();
                var h = new HttpListener();
                h.Prefixes.Add(RootUrl);
                try { h.Start(); _http = h; } catch (HttpListenerException) when (i < 9) { h.Close(); }
            }
            try
            {
                var s = JsonNode.Parse(File.ReadAllText(Path.Combine(_dir, "seed.json")));
                _projects = Resolve(s["projects"]) as JsonArray ?? new JsonArray();
                _models = Resolve(s["models"]) as JsonArray ?? new JsonArray();
                _clients = Resolve(s["clientInfo"]) as JsonArray ?? new JsonArray();
            }
            catch { Dispose(); throw; }
            _ = Task.Run(Loop);
        }

        public void Dispose() { try { _http.Stop(); _http.Close(); } catch (ObjectDisposedException) { } }

        // Seed file names in url fields become this server's file urls; their fileSize is the file's length.
        JsonNode Resolve(JsonNode n)
        {
            if (n is JsonArray a) foreach (var x in a) Resolve(x);
            if (n is not JsonObject o) return n;
            foreach (var k in o.Select(p => p.Key).ToList())
            {
                string u = k is "imgUrl" or "downloadURL" && o[k] is JsonValue v && v.TryGetValue(out string w) ? w : "";
                if (u.Length > 0 && !u.Contains("://") && File.Exists(Path.Combine(_dir, u)))
                {
                    o[k] = RootUrl + "files/" + Uri.EscapeDataString(u);
                    if (o.ContainsKey("fileSize")) o["fileSize"] = new FileInfo(Path.Combine(_dir, u)).Length;
                }
                else Resolve(o[k]);
            }
            return o;
        }

        async Task Loop()
        {
            while (true)
            {
                HttpListenerContext c;
                try { c = await _http.GetContextAsync(); } catch { return; }
                _ = Task.Run(() => Handle(c));
            }
        }

        void Handle(HttpListenerContext c)
        {
            var rq = c.Request;
            var rs = c.Response;
            try
            {
                string body;
                using (var r = new StreamReader(rq.InputStream, Encoding.UTF8)) body = r.ReadToEnd();
                var path = rq.Url.AbsolutePath;
                if (path.StartsWith("/files/")) { ServeFile(rq, rs, Uri.UnescapeDataString(path[7..])); return; }
                var (code, json) = path.StartsWith("/" + Api)
                    ? Route(rq.HttpMethod, path[(Api.Length + 1)..].Split('/'), rq.QueryString, body)
                    : (404, Err("no route " + path));
                Send(rs, code, json.ToJsonString(Json));
            }
            catch (Exception e) { try { Send(rs, 500, Err(e.Message).ToJsonString()); } catch { } }
        }

        static void Send(HttpListenerResponse rs, int code, string text)
        {
            var b = Encoding.UTF8.GetBytes(text);
            rs.StatusCode = code;
            rs.ContentType = "application/json; charset=utf-8";
            rs.ContentLength64 = b.Length;
            rs.OutputStream.Write(b);
            rs.Close();
        }

        void ServeFile(HttpListenerRequest rq, HttpListenerResponse rs, string name)
        {
            name = Path.GetFileName(name);
            var f = Path.Combine(_dir, name);
            if (name == "seed.json" || !File.Exists(f)) { Send(rs, 404, Err("no file " + name).ToJsonString()); return; }
            var b = File.ReadAllBytes(f);
            long from = 0, to = b.Length - 1;
            rs.StatusCode = 200;
            var range = rq.Headers["Range"];
            if (range != null && range.StartsWith("bytes="))
            {
                from = long.Parse(range[6..].Split('-')[0]); // the client resumes a download with "bytes=N-"
                if (from > to)
                {
                    rs.AddHeader("Content-Range", $"bytes */{b.Length}");
                    Send(rs, 416, Err("range not satisfiable").ToJsonString());
                    return;
                }
                rs.StatusCode = 206;
                rs.AddHeader("Content-Range", $"bytes {from}-{to}/{b.Length}");
            }
            rs.AddHeader("Accept-Ranges", "bytes");
            rs.ContentType = Path.GetExtension(f) switch { ".png" => "image/png", ".zip" => "application/zip", ".glb" => "model/gltf-binary", _ => "application/octet-stream" };
            rs.ContentLength64 = to - from + 1;
            rs.OutputStream.Write(b, (int)from, (int)(to - from + 1));
            rs.Close();
        }

        (int, JsonNode) Route(string m, string[] s, NameValueCollection q, string body)
        {
            string a = s[0], op = s.Length > 1 ? s[1] : "", arg = s.Length > 2 ? Uri.UnescapeDataString(s[2]) : null;
            lock (_lock)
                switch (m, a, op)
                {
                    case ("GET", "Project" or "Model", _):
                        return Catalog(a == "Model" ? _models : _projects, op, arg, q);
                    case ("GET", "Version", "GetClientInfo"):
                        int pid = Int(q["platformId"]);
                        return (200, Arr(_clients.Where(c => (int)c["platformId"] == pid)));
                    case ("GET", "Room", "GetNotPrivateRooms"):
                        return (200, new JsonArray(_rooms.Values.Where(r => !(bool)r["isPrivate"]).Select(Public).ToArray()));
                    case ("GET", "Room", "GetRooms"):
                        var codes = q.GetValues("relayCodes") ?? Array.Empty<string>();
                        return (200, new JsonArray(_rooms.Values.Where(r => codes.Contains((string)r["relayCode"], StringComparer.OrdinalIgnoreCase)).Select(Public).ToArray()));
                    case ("POST", "Room", "AddRoom"):
                        var n = JsonNode.Parse(body) as JsonObject;
                        var key = (string)n?["privateKey"];
                        if (string.IsNullOrEmpty(key) || string.IsNullOrEmpty((string)n["relayCode"])) return (400, Err("privateKey and relayCode are required"));
                        var room = new JsonObject();
                        foreach (var f in new[] { "projectId", "relayCode", "privateKey", "playerName", "roomName" }) room[f] = (string)n[f];
                        room["isPrivate"] = (bool?)n["isPrivate"] ?? false;
                        room["playersCount"] = (int?)n["playersCount"] ?? 0;
                        room["lastUpdatedDateTime"] = Stamp();
                        _rooms[key] = room;
                        return (200, Public(room));
                    case ("PUT", "Room", "UpdateRoom"):
                        var u = JsonNode.Parse(body);
                        if (!_rooms.TryGetValue((string)u?["privateKey"] ?? "", out var ur)) return (404, Err("no room with this privateKey"));
                        ur["playersCount"] = (int?)u["playersCount"] ?? 0;
                        ur["lastUpdatedDateTime"] = Stamp();
                        return (200, Public(ur));
                    case ("DELETE", "Room", "RemoveRoom"):
                        return _rooms.Remove((string)JsonNode.Parse(body)?["privateKey"] ?? "")
                            ? (200, new JsonObject { ["removed"] = 1 }) : (404, Err("no room with this privateKey"));
                    case ("DELETE", "Room", "RemoveUnusedRooms"):
                        var old = DateTime.UtcNow.AddSeconds(-Int(arg));
                        var gone = _rooms.Where(r => DateTime.Parse((string)r.Value["lastUpdatedDateTime"], null, DateTimeStyles.RoundtripKind) < old).Select(r => r.Key).ToList();
                        gone.ForEach(k => _rooms.Remove(k));
                        return (200, new JsonObject { ["removed"] = gone.Count });
                }
            return (404, Err($"no route {m} {string.Join('/', s)}"));
        }

        (int, JsonNode) Catalog(JsonArray list, string op, string arg, NameValueCollection q)
        {
            var live = list.Where(p => (bool?)p["published"] != false);
            switch (op)
            {
                case "GetProject":
                    var p = list.FirstOrDefault(x => (string)x["projectId"] == arg);
                    return p == null ? (404, Err("project not found: " + arg)) : (200, p.DeepClone());
                case "GetProjectsCount":
                    return (200, new JsonObject { ["count"] = live.Count() });
                case "GetAvailableProjectsPaged":
                    return (200, Data(Page(live, q), q["includeLikes"] != "false"));
                case "SearchProjects":
                    var t = (q["query"] ?? "").Trim();
                    return (200, Data(Page(live.Where(x => (x["title"] as JsonArray ?? new JsonArray()).Any(n => ((string)n?["name"] ?? "").Contains(t, StringComparison.OrdinalIgnoreCase))), q), true));
            }
            return (404, Err("no route " + op));
        }

        // sortBy is the client's ProjectSortType: 0 Popularity (likes + views), 1 Likes, 2 Views; page is 1-based.
        static IEnumerable<JsonNode> Page(IEnumerable<JsonNode> rows, NameValueCollection q)
        {
            int sort = Int(q["sortBy"]), page = Math.Max(1, Int(q["page"], 1)), limit = Math.Max(1, Int(q["limit"], 20));
            return rows.OrderByDescending(x => (sort == 2 ? 0 : Int(x, "likesCount")) + (sort == 1 ? 0 : Int(x, "viewsCount")))
                .Skip((page - 1) * limit).Take(limit);
        }

        static JsonObject Data(IEnumerable<JsonNode> rows, bool likes)
        {
            var a = Arr(rows);
            if (!likes) foreach (var x in a) x.AsObject().Remove("likesCount");
            return new JsonObject { ["data"] = a };
        }

        JsonNode Public(JsonObject room)
        {
            var r = room.DeepClone().AsObject();
            r.Remove("privateKey");
            var id = (string)room["projectId"];
            var p = _projects.Concat(_models).FirstOrDefault(x => (string)x["projectId"] == id);
            r["downloadUrl"] = p?["downloadRoomUrl"]?.DeepClone() ?? new JsonArray();
            return r;
        }

        static JsonArray Arr(IEnumerable<JsonNode> rows) => new(rows.Select(x => x.DeepClone()).ToArray());
        static JsonObject Err(string m) => new() { ["error"] = m };
        static string Stamp() => DateTime.UtcNow.ToString("o");
        static int Int(string v, int d = 0) => int.TryParse(v, out var i) ? i : d;
        static int Int(JsonNode x, string k) => x[k] is JsonValue v && v.TryGetValue(out int i) ? i : 0;
    }
}
