// Stand-in for Unity's textures and sprites (Texture, Texture2D, RenderTexture, Cubemap, Texture2DArray, Sprite, Graphics.Blit): pixels kept in memory; PNG encoded for real, loaded images give their size from the header and blank pixels.
using System;
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
    public enum TextureFormat { RGB24 = 3, RGBA32 = 4 }
    public enum RenderTextureFormat { ARGB32 = 0 }
    public enum RenderTextureReadWrite { Default, Linear, sRGB }
    public enum FilterMode { Bilinear = 1 }
    public enum TextureWrapMode { Clamp = 1 }
    public enum CubemapFace { PositiveX, NegativeX, PositiveY, NegativeY, PositiveZ, NegativeZ }

    public class Texture : Object
    {
        internal int w, h;
        internal Color[] px;
        public virtual int width { get => w; set => w = value; }
        public virtual int height { get => h; set => h = value; }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public TextureWrapMode wrapMode { get; set; }
        internal void Alloc(int width, int height) { w = Math.Max(1, width); h = Math.Max(1, height); px = new Color[w * h]; }
        internal int Index(int x, int y) => Mathf.Clamp(y, 0, h - 1) * w + Mathf.Clamp(x, 0, w - 1);
        internal Color Sample(float u, float v) => px == null ? Color.clear : px[Index((int)(u * w), (int)(v * h))];
    }

    public class Texture2D : Texture
    {
        byte[] encoded;
        Texture2D() : this(2, 2, TextureFormat.RGBA32, false) { }
        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : this(width, height, textureFormat, mipChain, false) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear) { Alloc(width, height); format = textureFormat; }
        public TextureFormat format { get; private set; }
        public Experimental.Rendering.GraphicsFormat graphicsFormat => format == TextureFormat.RGB24 ? Experimental.Rendering.GraphicsFormat.R8G8B8_SRGB : Experimental.Rendering.GraphicsFormat.R8G8B8A8_SRGB;
        static Texture2D white;
        public static Texture2D whiteTexture { get { if (white == null) { white = new Texture2D(4, 4, TextureFormat.RGBA32, false) { name = "UnityWhite" }; Array.Fill(white.px, Color.white); } return white; } }

        public void SetPixel(int x, int y, Color color) { if (x < 0 || y < 0 || x >= w || y >= h) return; px[y * w + x] = color; encoded = null; }
        public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight)
        {
            var r = new Color[blockWidth * blockHeight];
            for (int j = 0; j < blockHeight; j++) for (int i = 0; i < blockWidth; i++) r[j * blockWidth + i] = px[Index(x + i, y + j)];
            return r;
        }
        /// <summary>
        /// A colors array shorter than the texture fills only the first pixels here, whereas Unity
        /// throws when the array is smaller than width times height.
        /// </summary>
        public void SetPixels32(Color32[] colors) { for (int i = 0; i < Math.Min(colors.Length, px.Length); i++) px[i] = colors[i]; encoded = null; }
        public void Apply() { }
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable = false) { }

        public void ReadPixels(Rect source, int destX, int destY)
        {
            var rt = RenderTexture.active;
            for (int j = 0; j < (int)source.height; j++)
                for (int i = 0; i < (int)source.width; i++)
                    SetPixel(destX + i, destY + j, rt != null && rt.px != null ? rt.Sample((source.x + i + 0.5f) / rt.w, (source.y + j + 0.5f) / rt.h) : Color.black);
        }

        public bool LoadImage(byte[] data) => LoadImage(data, false);
        /// <summary>
        /// LoadImage reads only the width and height from the PNG or JPEG header and leaves every
        /// pixel at the default Color, unlike Unity, which decodes the image into the texture;
        /// markNonReadable is ignored.
        /// </summary>
        public bool LoadImage(byte[] data, bool markNonReadable)
        {
            if (!ImageSize(data, out int iw, out int ih)) return false;
            Alloc(iw, ih);
            encoded = data;
            return true;
        }

        static bool ImageSize(byte[] d, out int w, out int h)
        {
            w = h = 0;
            if (d == null || d.Length < 24) return false;
            if (d[0] == 0x89 && d[1] == 'P' && d[2] == 'N' && d[3] == 'G') { w = BE(d, 16); h = BE(d, 20); return w > 0 && h > 0; }
            if (d[0] != 0xFF || d[1] != 0xD8) return false;
            for (int i = 2; i + 9 < d.Length;)
            {
                if (d[i] != 0xFF) { i++; continue; }
                int m = d[i + 1], len = d[i + 2] << 8 | d[i + 3];
                if (m >= 0xC0 && m <= 0xCF && m != 0xC4 && m != 0xC8 && m != 0xCC) { h = d[i + 5] << 8 | d[i + 6]; w = d[i + 7] << 8 | d[i + 8]; return w > 0 && h > 0; }
                i += 2 + len;
            }
            return false;
        }
        static int BE(byte[] d, int o) => d[o] << 24 | d[o + 1] << 16 | d[o + 2] << 8 | d[o + 3];

        /// <summary>
        /// A PNG that came in through LoadImage is returned byte for byte, not re-encoded from the
        /// pixels.
        /// </summary>
        public byte[] EncodeToPNG() => encoded != null && encoded[0] == 0x89 ? encoded : Png();
        public byte[] EncodeToJPG() => EncodeToJPG(75);
        // No JPEG encoder here: a PNG stands in, which LoadImage reads alike.
        public byte[] EncodeToJPG(int quality) => encoded != null && encoded[0] == 0xFF ? encoded : Png();

        byte[] Png()
        {
            var raw = new MemoryStream();
            for (int y = h - 1; y >= 0; y--)
            {
                raw.WriteByte(0);
                for (int x = 0; x < w; x++) { Color32 c = px[y * w + x]; raw.WriteByte(c.r); raw.WriteByte(c.g); raw.WriteByte(c.b); raw.WriteByte(c.a); }
            }
            var z = new MemoryStream();
            using (var zs = new ZLibStream(z, CompressionLevel.Fastest, true)) raw.WriteTo(zs);
            var o = new MemoryStream();
            o.Write(new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A });
            var hdr = new byte[13]; Put(hdr, 0, w); Put(hdr, 4, h); hdr[8] = 8; hdr[9] = 6;
            Chunk(o, "IHDR", hdr); Chunk(o, "IDAT", z.ToArray()); Chunk(o, "IEND", Array.Empty<byte>());
            return o.ToArray();
        }
        static void Put(byte[] b, int o, int v) { b[o] = (byte)(v >> 24); b[o + 1] = (byte)(v >> 16); b[o + 2] = (byte)(v >> 8); b[o + 3] = (byte)v; }
        static void Chunk(Stream s, string type, byte[] data)
        {
            var b = new byte[12 + data.Length];
            Put(b, 0, data.Length);
            for (int i = 0; i < 4; i++) b[4 + i] = (byte)type[i];
            data.CopyTo(b, 8);
            uint crc = 0xFFFFFFFF;
            for (int i = 4; i < 8 + data.Length; i++) { crc ^= b[i]; for (int k = 0; k < 8; k++) crc = (crc >> 1) ^ (0xEDB88320 & (uint)-(int)(crc & 1)); }
            Put(b, 8 + data.Length, (int)~crc);
            s.Write(b);
        }
    }

    public class RenderTexture : Texture
    {
        public static RenderTexture active { get; set; }
        RenderTexture() : this(256, 256, 0) { }
        public RenderTexture(int width, int height, int depth) { Alloc(width, height); }
        /// <summary>
        /// GetTemporary always allocates a new texture and ignores the format and read/write
        /// arguments, with no pooling as in Unity, so ReleaseTemporary does no more than clear
        /// active when it matches.
        /// </summary>
        public static RenderTexture GetTemporary(int width, int height, int depthBuffer = 0) => new RenderTexture(width, height, depthBuffer);
        public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format, RenderTextureReadWrite readWrite = RenderTextureReadWrite.Default) => new RenderTexture(width, height, depthBuffer);
        public static void ReleaseTemporary(RenderTexture temp) { if (active == temp) active = null; }
        public void Release() { }
    }

    public class Cubemap : Texture
    {
        readonly Color[][] faces = new Color[6][];
        Cubemap() : this(1, TextureFormat.RGBA32, false) { }
        public Cubemap(int width, TextureFormat textureFormat, bool mipChain) { w = h = Math.Max(1, width); for (int i = 0; i < 6; i++) faces[i] = new Color[w * w]; }
        public Color GetPixel(CubemapFace face, int x, int y) => faces[(int)face][Index(x, y)];
        public void SetPixels(Color[] colors, CubemapFace face) => Array.Copy(colors, faces[(int)face], Math.Min(colors.Length, w * w));
        public void Apply() { }
    }

    public class Texture2DArray : Texture { }

    public sealed class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Vector4 border { get; private set; }
        /// <summary>
        /// Pivot, pixelsPerUnit, extrude and meshType are accepted but not kept by this stub.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f, uint extrude = 0, SpriteMeshType meshType = SpriteMeshType.Tight, Vector4 border = default)
            => new Sprite { texture = texture, rect = rect, border = border, name = texture != null ? texture.name : "" };
    }

    public enum SpriteMeshType { FullRect, Tight }

    public static class Graphics
    {
        public static void Blit(Texture source, RenderTexture dest)
        {
            if (dest == null || source == null) return;
            // Each destination pixel takes the nearest source pixel, with coordinates clamped at
            // the edges, whereas Unity filters according to the texture's filterMode.
            for (int y = 0; y < dest.h; y++) for (int x = 0; x < dest.w; x++) dest.px[y * dest.w + x] = source.Sample((x + 0.5f) / dest.w, (y + 0.5f) / dest.h);
        }
    }
}

namespace UnityEngine.Experimental.Rendering
{
    public enum GraphicsFormat { R8G8B8_SRGB = 5, R8G8B8A8_SRGB = 8 }
    public static class GraphicsFormatUtility
    {
        public static uint ComputeMipmapSize(int width, int height, GraphicsFormat format) => (uint)(width * height * (format == GraphicsFormat.R8G8B8_SRGB ? 3 : 4));
    }
}
