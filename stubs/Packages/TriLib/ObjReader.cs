// Stand-in for TriLib's OBJ reader (TriLibCore): Wavefront OBJ + MTL into GameObjects with MeshFilter/MeshRenderer; x mirrored into Unity's left-handed axes.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using GLTFast;
using UnityEngine;

namespace TriLibCore
{
    internal static class ObjReader
    {
        sealed class Group { public string name; public readonly List<(string mat, List<int[]> faces)> parts = new List<(string, List<int[]>)>(); }

        static float F(string s) => float.Parse(s, NumberStyles.Float, CultureInfo.InvariantCulture);

        public static GameObject Read(AssetLoaderContext ctx, byte[] data, string name)
        {
            var v = new List<Vector3>(); var vt = new List<Vector2>(); var vn = new List<Vector3>();
            var groups = new List<Group>();
            var materials = new Dictionary<string, Material>();
            Group cur = null; string mat = null;
            List<int[]> Faces()
            {
                if (cur == null) groups.Add(cur = new Group { name = name });
                if (cur.parts.Count == 0 || cur.parts[^1].mat != mat) cur.parts.Add((mat, new List<int[]>()));
                return cur.parts[^1].faces;
            }
            foreach (var (key, rest, a) in Lines(data))
            {
                switch (key)
                {
                    case "v": v.Add(new Vector3(-F(a[0]), F(a[1]), F(a[2]))); break;
                    case "vn": vn.Add(new Vector3(-F(a[0]), F(a[1]), F(a[2]))); break;
                    case "vt": vt.Add(new Vector2(F(a[0]), a.Length > 1 ? F(a[1]) : 0f)); break;
                    case "o": case "g": groups.Add(cur = new Group { name = rest }); break;
                    case "usemtl": mat = rest; break;
                    case "mtllib": ReadMtl(ctx, rest, materials); break;
                    case "f":
                        var idx = new int[a.Length * 3];
                        for (int i = 0; i < a.Length; i++)
                        {
                            var p = a[i].Split('/');
                            idx[i * 3] = Index(p[0], v.Count);
                            idx[i * 3 + 1] = p.Length > 1 && p[1].Length > 0 ? Index(p[1], vt.Count) : -1;
                            idx[i * 3 + 2] = p.Length > 2 && p[2].Length > 0 ? Index(p[2], vn.Count) : -1;
                        }
                        Faces().Add(idx);
                        break;
                }
            }
            if (v.Count == 0) throw new InvalidDataException("OBJ has no vertices: " + ctx.Filename);

            var root = new GameObject(name);
            foreach (var g in groups)
            {
                if (g.parts.TrueForAll(p => p.faces.Count == 0)) continue;
                var go = new GameObject(g.name);
                go.transform.SetParent(root.transform, false);
                var pos = new List<Vector3>(); var nrm = new List<Vector3>(); var uv = new List<Vector2>();
                var map = new Dictionary<(int, int, int), int>();
                var subs = new List<int[]>(); var mats = new List<Material>();
                bool hasN = true;
                foreach (var (mname, faces) in g.parts)
                {
                    if (faces.Count == 0) continue;
                    var tris = new List<int>();
                    foreach (var f in faces)
                    {
                        int n = f.Length / 3;
                        var corner = new int[n];
                        for (int i = 0; i < n; i++)
                        {
                            var k = (f[i * 3], f[i * 3 + 1], f[i * 3 + 2]);
                            if (!map.TryGetValue(k, out corner[i]))
                            {
                                map[k] = corner[i] = pos.Count;
                                pos.Add(v[k.Item1]);
                                uv.Add(k.Item2 >= 0 ? vt[k.Item2] : Vector2.zero);
                                if (k.Item3 >= 0) nrm.Add(vn[k.Item3]); else { nrm.Add(Vector3.zero); hasN = false; }
                            }
                        }
                        for (int i = 1; i + 1 < n; i++) { tris.Add(corner[0]); tris.Add(corner[i + 1]); tris.Add(corner[i]); }
                    }
                    subs.Add(tris.ToArray());
                    mats.Add(mname != null && materials.TryGetValue(mname, out var m) ? m : GltfReader.DefaultMaterial(mname));
                }
                go.AddComponent<MeshFilter>().sharedMesh = GltfReader.NewMesh(g.name, pos, hasN ? nrm : null, uv, subs);
                go.AddComponent<MeshRenderer>().sharedMaterials = mats.ToArray();
            }
            return root;
        }

        static int Index(string s, int count) { int i = int.Parse(s, CultureInfo.InvariantCulture); return i < 0 ? count + i : i - 1; }

        // The "key rest" lines of an OBJ or MTL text (blank, comment and bare-key lines skipped), rest also split on blanks.
        static IEnumerable<(string key, string rest, string[] a)> Lines(byte[] data)
        {
            foreach (var raw in Encoding.UTF8.GetString(data).Split('\n'))
            {
                var line = raw.Trim();
                int sp = line.IndexOfAny(new[] { ' ', '\t' });
                if (sp < 0 || line[0] == '#') continue;
                string rest = line.Substring(sp + 1).Trim();
                yield return (line.Substring(0, sp), rest, rest.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries));
            }
        }

        /// <summary>
        /// Only newmtl, Kd, d, Tr and map_Kd are read, and every other MTL statement is skipped,
        /// whereas TriLib also maps further properties such as specular and bump textures.
        /// </summary>
        static void ReadMtl(AssetLoaderContext ctx, string file, Dictionary<string, Material> materials)
        {
            var bytes = ctx.ReadRelative(file);
            if (bytes == null) return;
            Material m = null;
            foreach (var (key, rest, a) in Lines(bytes))
            {
                if (key == "newmtl") materials[rest] = m = GltfReader.DefaultMaterial(rest);
                else if (m == null) continue;
                else if (key == "Kd" && a.Length >= 3) { var c = m.color; m.color = new Color(F(a[0]), F(a[1]), F(a[2]), c.a); }
                else if (key == "d" || key == "Tr") { var c = m.color; c.a = key == "d" ? F(a[0]) : 1f - F(a[0]); m.color = c; }
                else if (key == "map_Kd") { var t = AssetLoader.LoadTexture(ctx, a[^1]); if (t.UnityTexture != null) m.mainTexture = t.UnityTexture; }
            }
        }
    }
}
