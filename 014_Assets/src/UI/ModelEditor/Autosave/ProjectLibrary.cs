/*
 * Holds the project's textures, models and prefab definitions in memory, each keyed by a content
 * hash of its bytes. The Add methods hash the input and return the existing id when the bytes are
 * already present, so adding the same thing twice does not create a duplicate. Every change fires
 * Changed, and updating a prefab definition also fires PrefabDefChanged. Decoded textures are
 * created on first request, cached on the asset, and destroyed by RemoveAsset and Clear.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Depending on Kind, Bytes holds an image file, a model file, or UTF-8 prefab JSON; the Add
/// methods set Id to Hash(Bytes), but AddRaw accepts any id.
/// </summary>
[Serializable]
public class ProjectAsset
{
    public string Id;
    public AssetKind Kind;
    public string Name;
    public string SourceExt = "glb";
    public byte[] Bytes;
    /// <summary>JPEG PNG bajtlari (Project galereyasi) — tekstura yoki model onizlemesi.</summary>
    public byte[] Thumb;
    public List<string> Deps;

    /// <summary>
    /// Runtime-only caches filled lazily by GetTexture and GetThumbTexture; the library destroys
    /// them when the asset is removed or cleared.
    /// </summary>
    [NonSerialized] public Texture2D DecodedTexture;
    [NonSerialized] public Texture2D DecodedThumb;
}

public class ProjectLibrary
{
    private readonly List<ProjectAsset> _assets = new List<ProjectAsset>();
    public static ProjectLibrary Active;
    public IReadOnlyList<ProjectAsset> Assets => _assets;
    public event Action Changed;
    public event Action<string> PrefabDefChanged;

    /// <summary>
    /// Returns null for null or empty bytes; for bytes already stored it returns the old id without
    /// renaming the asset or raising Changed.
    /// </summary>
    public string AddTexture(byte[] bytes, string name)
    {
        if (bytes == null || bytes.Length == 0) return null;
        var id = Hash(bytes);
        if (FindById(id) != null) return id;

        _assets.Add(new ProjectAsset
        {
            Id = id,
            Kind = AssetKind.Texture,
            Name = string.IsNullOrEmpty(name) ? ModelViewLocalization.Format("model_editor.project.default_texture_name", "Texture {0}", _assets.Count + 1) : name,
            Bytes = bytes
        });
        Changed?.Invoke();
        return id;
    }

    /// <summary>
    /// Works like AddTexture, but a duplicate that has no thumbnail yet takes the new one, and only
    /// then is Changed raised.
    /// </summary>
    public string AddModel(byte[] bytes, string name, byte[] thumb, string ext = "glb")
    {
        if (bytes == null || bytes.Length == 0) return null;
        var id = Hash(bytes);
        var existing = FindById(id);
        if (existing != null)
        {
            // Ayni baytlar, farkli thumb slot geldiyse (ornegin World'den surukleyip eklendi)
            // eksik thumb da olsa geri doldur
            if (existing.Thumb == null && thumb != null) { existing.Thumb = thumb; Changed?.Invoke(); }
            return id;
        }

        _assets.Add(new ProjectAsset
        {
            Id = id,
            Kind = AssetKind.Model,
            Name = string.IsNullOrEmpty(name) ? ModelViewLocalization.Format("model_editor.project.default_model_name", "Model {0}", _assets.Count + 1) : name,
            Bytes = bytes,
            Thumb = thumb,
            SourceExt = string.IsNullOrEmpty(ext) ? "glb" : ext
        });
        Changed?.Invoke();
        return id;
    }

    public string AddPrefab(string defJson, string name, byte[] thumb)
    {
        if (string.IsNullOrEmpty(defJson)) return null;
        // The id comes from the JSON text, so the same definition written with different
        // whitespace gets a separate id.
        var bytes = System.Text.Encoding.UTF8.GetBytes(defJson);
        var id = Hash(bytes);
        if (FindById(id) != null) return id;
        _assets.Add(new ProjectAsset
        {
            Id = id, Kind = AssetKind.Prefab,
            Name = string.IsNullOrEmpty(name) ? ModelViewLocalization.Format("model_editor.project.default_prefab_name", "Prefab {0}", _assets.Count + 1) : name,
            Bytes = bytes, Thumb = thumb
        });
        Changed?.Invoke();
        return id;
    }

    public PrefabDefDto GetPrefabDef(string id)
    {
        var a = FindById(id);
        if (a == null || a.Kind != AssetKind.Prefab || a.Bytes == null) return null;
        return JsonUtility.FromJson<PrefabDefDto>(System.Text.Encoding.UTF8.GetString(a.Bytes));
    }

    /// <summary>
    /// The id is kept while Bytes are replaced, so references stay valid even though the id no
    /// longer equals Hash(Bytes); a null thumb leaves the old thumbnail in place.
    /// </summary>
    public void UpdatePrefabDef(string id, string defJson, byte[] thumb = null)
    {
        var a = FindById(id);
        if (a == null || a.Kind != AssetKind.Prefab || string.IsNullOrEmpty(defJson)) return;
        a.Bytes = System.Text.Encoding.UTF8.GetBytes(defJson);
        if (thumb != null)
        {
            a.Thumb = thumb;
            // Destroying the cached decode makes the next GetThumbTexture call decode the new
            // thumbnail bytes.
            if (a.DecodedThumb != null) { UnityEngine.Object.Destroy(a.DecodedThumb); a.DecodedThumb = null; }
        }
        Changed?.Invoke();           // galeri ikonlarini yenile
        PrefabDefChanged?.Invoke(id); // editorde acik prefab entry'lerini canliyla yeniden kur
    }

    /// <summary>Galeri onizleme dokusu — model ve tekstura icin (yoksa null).</summary>
    public Texture2D GetThumbTexture(string id)
    {
        var a = FindById(id);
        if (a == null || a.Thumb == null) return null;
        if (a.DecodedThumb == null)
        {
            // The 2x2 size is a placeholder that LoadImage replaces with the image size;
            // thumbnails get no mipmaps, while library textures in GetTexture do.
            var tex = new Texture2D(2, 2, TextureFormat.RGBA32, false) { name = "Thumb_" + id.Substring(0, Mathf.Min(6, id.Length)) };
            // If decoding fails, the texture is destroyed and the cache stays null, so each later
            // call tries again.
            if (tex.LoadImage(a.Thumb)) a.DecodedThumb = tex; else UnityEngine.Object.Destroy(tex);
        }
        return a.DecodedThumb;
    }

    /// <summary>
    /// Linear scan, so lookups cost grows with the library size; null or empty ids return null.
    /// </summary>
    public ProjectAsset FindById(string id)
    {
        if (string.IsNullOrEmpty(id)) return null;
        for (var i = 0; i < _assets.Count; i++)
            if (_assets[i].Id == id) return _assets[i];
        return null;
    }

    public Texture2D GetTexture(string id)
    {
        var a = FindById(id);
        if (a == null || a.Kind != AssetKind.Texture || a.Bytes == null) return null;
        if (a.DecodedTexture == null)
        {
            var tex = new Texture2D(2, 2, TextureFormat.RGBA32, true) { name = "LibTex_" + id.Substring(0, Mathf.Min(6, id.Length)) };
            if (tex.LoadImage(a.Bytes)) a.DecodedTexture = tex; else UnityEngine.Object.Destroy(tex);
        }
        return a.DecodedTexture;
    }

    /// <summary>
    /// Adds an asset built elsewhere, as restore code does, without checking its hash; an id that
    /// is already present keeps the stored asset.
    /// </summary>
    public void AddRaw(ProjectAsset asset)
    {
        if (asset == null || string.IsNullOrEmpty(asset.Id)) return;
        if (FindById(asset.Id) != null) return;
        _assets.Add(asset);
        Changed?.Invoke();
    }

    public void Rename(string id, string newName)
    {
        var a = FindById(id);
        if (a == null || string.IsNullOrWhiteSpace(newName)) return;
        // Whitespace-only names are rejected before this line; valid names are stored trimmed.
        a.Name = newName.Trim();
        Changed?.Invoke();
    }

    public bool RemoveAsset(string id)
    {
        var a = FindById(id);
        if (a == null) return false;
        if (a.DecodedTexture != null) UnityEngine.Object.Destroy(a.DecodedTexture);
        if (a.DecodedThumb != null) UnityEngine.Object.Destroy(a.DecodedThumb);
        _assets.Remove(a);
        Changed?.Invoke();
        return true;
    }

    public void Clear()
    {
        for (var i = 0; i < _assets.Count; i++)
        {
            if (_assets[i].DecodedTexture != null) UnityEngine.Object.Destroy(_assets[i].DecodedTexture);
            if (_assets[i].DecodedThumb != null) UnityEngine.Object.Destroy(_assets[i].DecodedThumb);
        }
        _assets.Clear();
        Changed?.Invoke();
    }

    /// <summary>
    /// FNV-1a 64-bit: each byte is XORed into the hash, and the hash is then multiplied by the FNV
    /// prime. Overflow wraps in the default unchecked context, and "x16" gives 16 lowercase hex
    /// digits, keeping leading zeros.
    /// </summary>
    internal static string Hash(byte[] b)
    {
        // FNV-1a 64
        ulong h = 14695981039346656037UL;
        for (var i = 0; i < b.Length; i++) { h ^= b[i]; h *= 1099511628211UL; }
        return h.ToString("x16");
    }
}
