using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;

/// <summary>One file asset inside a <c>.motion</c> project.</summary>
public class ContainerAsset
{
    /// <summary><see cref="SceneComponentKind"/> of the referencing component.</summary>
    public byte Kind;
    /// <summary>The component <c>Id</c> (a filename).</summary>
    public string Id;
    /// <summary>The raw file bytes.</summary>
    public byte[] Blob;
}

/// <summary>
/// On-disk container for scene payloads. A <c>.sgir</c> predates the container
/// and is a bare payload; a <c>.motion</c> wraps the payload and, when an asset
/// store is supplied, all file-referencing assets inline.
///
/// Layout: <c>MREX</c> · version(1) · flags(1) · [flags&amp;2: preview — u32 len,
/// JPEG] · [flags&amp;4: assets — u32 count, count × (u8 kind, u16 idLen, id,
/// u32 blobLen, blob)] · payload. The payload is either <c>.sgir</c> bytes or a
/// <c>glTF</c> export; the container is transparent to whoever parses it.
/// </summary>
public static class SceneContainer
{
    private static readonly byte[] Magic = { (byte)'M', (byte)'R', (byte)'E', (byte)'X' };
    private const byte Version = 3;
    private const byte FlagEncrypted = 1;
    private const byte FlagHasPreview = 2;
    private const byte FlagAssets = 4;
    /// <summary>
    /// Four magic bytes, then version, then flags, so the flags are always data[5].
    /// </summary>
    private const int HeaderLen = 6;
    /// <summary>
    /// AES block size; the IV is stored in front of the ciphertext.
    /// </summary>
    private const int IvLen = 16;

    // Shared AES-256 key for encrypted containers.
    private static readonly byte[] Key = new byte[]
    {
        0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00,
        0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00,
        0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00,
        0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00,
    };

    /// <summary>True when <paramref name="data"/> starts with the container header.</summary>
    public static bool IsContainer(byte[] data)
    {
        // Requires the full header, so callers can read data[5] without a length check.
        if (data == null || data.Length < HeaderLen)
            return false;
        for (int i = 0; i < Magic.Length; i++)
        {
            if (data[i] != Magic[i])
                return false;
        }
        return true;
    }

    /// <summary>True for a project carrying inline assets (a <c>.motion</c>).</summary>
    public static bool IsProject(byte[] data)
    {
        return IsContainer(data) && (data[5] & FlagAssets) != 0;
    }

    /// <summary>
    /// <paramref name="previewJpeg"/> / <paramref name="assets"/> are bookkeeping
    /// and are never encrypted: previews and asset viewers must work on an
    /// encrypted project. When every optional part is empty and
    /// <paramref name="encrypt"/> is false the payload is returned unchanged, so
    /// a plain <c>.sgir</c> still round-trips byte-for-byte.
    /// </summary>
    public static byte[] Pack(byte[] payload, bool encrypt, byte[] previewJpeg, IList<ContainerAsset> assets = null)
    {
        bool hasPreview = previewJpeg != null && previewJpeg.Length > 0;
        bool hasAssets = assets != null && assets.Count > 0;
        // Returns the same array instance, not a copy.
        if (!encrypt && !hasPreview && !hasAssets)
            return payload;

        byte flags = 0;
        if (encrypt)
            flags |= FlagEncrypted;
        if (hasPreview)
            flags |= FlagHasPreview;
        if (hasAssets)
            flags |= FlagAssets;

        byte[] container;
        if (encrypt)
        {
            // A fresh random IV per pack, so packing the same payload twice gives different bytes.
            Encrypt(payload, out byte[] iv, out byte[] cipher);
            container = new byte[IvLen + cipher.Length];
            Array.Copy(iv, 0, container, 0, IvLen);
            Array.Copy(cipher, 0, container, IvLen, cipher.Length);
        }
        else
        {
            container = payload;
        }

        using (var stream = new MemoryStream())
        {
            stream.Write(Magic, 0, Magic.Length);
            stream.WriteByte(Version);
            stream.WriteByte(flags);
            // The order preview, assets, payload must match what Unlock, ReadPreview and
            // ReadAssets walk.
            if (hasPreview)
            {
                WriteU32(stream, (uint)previewJpeg.Length);
                stream.Write(previewJpeg, 0, previewJpeg.Length);
            }
            if (hasAssets)
            {
                WriteU32(stream, (uint)assets.Count);
                for (int i = 0; i < assets.Count; i++)
                {
                    var asset = assets[i];
                    // A null id is written with length zero and reads back as an empty string.
                    var idBytes = Encoding.UTF8.GetBytes(asset.Id ?? "");
                    stream.WriteByte(asset.Kind);
                    WriteU16(stream, (ushort)idBytes.Length);
                    stream.Write(idBytes, 0, idBytes.Length);
                    // A null blob is written with length zero and reads back as an empty array,
                    // not null.
                    WriteU32(stream, (uint)(asset.Blob != null ? asset.Blob.Length : 0));
                    if (asset.Blob != null)
                        stream.Write(asset.Blob, 0, asset.Blob.Length);
                }
            }
            // The payload has no length prefix; it is whatever remains after the optional
            // sections.
            stream.Write(container, 0, container.Length);
            return stream.ToArray();
        }
    }

    /// <summary>Encrypted container without preview or assets.</summary>
    public static byte[] Lock(byte[] glb)
    {
        return Pack(glb, true, null);
    }

    /// <summary>
    /// Strips the container and returns the raw payload. Non-container input is
    /// returned unchanged, so always-on callers accept unwrapped bytes.
    /// </summary>
    public static byte[] Unlock(byte[] data)
    {
        if (!IsContainer(data))
            return data;
        byte flags = data[5];
        int pos = HeaderLen;
        if ((flags & FlagHasPreview) != 0)
        {
            // Unlock throws on a truncated container, while ReadPreview and ReadAssets return null
            // or an empty list.
            if (!TrySkipPreview(data, ref pos))
                throw new InvalidDataException("Truncated project container.");
        }
        if ((flags & FlagAssets) != 0)
            pos = SkipAssets(data, pos);

        byte[] rest = new byte[data.Length - pos];
        Array.Copy(data, pos, rest, 0, rest.Length);

        if ((flags & FlagEncrypted) != 0)
        {
            // An encrypted body shorter than one IV cannot hold the IV.
            if (rest.Length < IvLen)
                throw new InvalidDataException("Truncated project container.");
            byte[] iv = new byte[IvLen];
            Array.Copy(rest, 0, iv, 0, IvLen);
            byte[] cipher = new byte[rest.Length - IvLen];
            Array.Copy(rest, IvLen, cipher, 0, cipher.Length);
            return Decrypt(cipher, iv);
        }
        return rest;
    }

    /// <summary>The embedded thumbnail, or null when there is none.</summary>
    public static byte[] ReadPreview(byte[] data)
    {
        if (!IsContainer(data))
            return null;
        byte flags = data[5];
        if ((flags & FlagHasPreview) == 0)
            return null;
        if (data.Length < HeaderLen + 4)
            return null;
        uint len = ReadU32(data, HeaderLen);
        // A zero-length preview is reported as none.
        if (len == 0 || HeaderLen + 4 + len > data.Length)
            return null;
        var preview = new byte[len];
        Array.Copy(data, HeaderLen + 4, preview, 0, (int)len);
        return preview;
    }

    /// <summary>The assets a project carries, or an empty list.</summary>
    public static List<ContainerAsset> ReadAssets(byte[] data)
    {
        var result = new List<ContainerAsset>();
        if (!IsContainer(data) || (data[5] & FlagAssets) == 0)
            return result;

        int pos = HeaderLen;
        if ((data[5] & FlagHasPreview) != 0)
        {
            if (!TrySkipPreview(data, ref pos))
                return result;
        }
        if (data.Length - pos < 4)
            return result;
        uint count = ReadU32(data, pos);
        pos += 4;
        // A truncated entry ends the loop, returning the assets read so far.
        for (uint i = 0; i < count; i++)
        {
            if (data.Length - pos < 3)
                break;
            byte kind = data[pos]; pos += 1;
            ushort idLen = ReadU16(data, pos); pos += 2;
            if (data.Length - pos < idLen + 4)
                break;
            string id = Encoding.UTF8.GetString(data, pos, idLen); pos += idLen;
            uint blobLen = ReadU32(data, pos); pos += 4;
            // Compared as uint so a length above int.MaxValue cannot wrap negative and pass the
            // check.
            if (blobLen > (uint)(data.Length - pos))
                break;
            var blob = new byte[blobLen];
            Array.Copy(data, pos, blob, 0, (int)blobLen); pos += (int)blobLen;
            result.Add(new ContainerAsset { Kind = kind, Id = id, Blob = blob });
        }
        return result;
    }

    private static bool TrySkipPreview(byte[] data, ref int pos)
    {
        if (data.Length - pos < 4)
            return false;
        uint previewLen = ReadU32(data, pos);
        // Same unsigned comparison as in ReadAssets; on failure pos is left unchanged.
        if (previewLen > (uint)(data.Length - pos - 4))
            return false;
        pos += 4 + (int)previewLen;
        return true;
    }

    private static int SkipAssets(byte[] data, int offset)
    {
        if (data.Length - offset < 4)
            throw new InvalidDataException("Truncated project container.");
        uint count = ReadU32(data, offset); offset += 4;
        for (uint i = 0; i < count; i++)
        {
            if (data.Length - offset < 3)
                throw new InvalidDataException("Truncated project container.");
            offset += 1;                       // kind
            ushort idLen = ReadU16(data, offset); offset += 2;
            if (data.Length - offset < idLen + 4)
                throw new InvalidDataException("Truncated project container.");
            offset += idLen;
            uint blobLen = ReadU32(data, offset); offset += 4;
            if (blobLen > (uint)(data.Length - offset))
                throw new InvalidDataException("Truncated project container.");
            offset += (int)blobLen;
        }
        return offset;
    }

    /// <summary>
    /// Little-endian: 0x01020304 is written as 04 03 02 01.
    /// </summary>
    private static void WriteU32(Stream s, uint v)
    {
        s.WriteByte((byte)(v & 0xFF));
        s.WriteByte((byte)((v >> 8) & 0xFF));
        s.WriteByte((byte)((v >> 16) & 0xFF));
        s.WriteByte((byte)((v >> 24) & 0xFF));
    }
    private static void WriteU16(Stream s, ushort v)
    {
        s.WriteByte((byte)(v & 0xFF));
        s.WriteByte((byte)((v >> 8) & 0xFF));
    }
    private static uint ReadU32(byte[] d, int o)
    {
        return (uint)(d[o] | (d[o + 1] << 8) | (d[o + 2] << 16) | (d[o + 3] << 24));
    }
    private static ushort ReadU16(byte[] d, int o)
    {
        return (ushort)(d[o] | (d[o + 1] << 8));
    }

    private static void Encrypt(byte[] plain, out byte[] iv, out byte[] cipher)
    {
        using (var aes = Aes.Create())
        {
            // Encrypt and Decrypt share this key, mode and padding, so a container only opens with
            // the same settings.
            aes.Key = Key;
            aes.Mode = CipherMode.CBC;
            aes.Padding = PaddingMode.PKCS7;
            aes.GenerateIV();
            iv = aes.IV;
            using (var transform = aes.CreateEncryptor())
                cipher = transform.TransformFinalBlock(plain, 0, plain.Length);
        }
    }

    private static byte[] Decrypt(byte[] cipher, byte[] iv)
    {
        using (var aes = Aes.Create())
        {
            aes.Key = Key;
            aes.Mode = CipherMode.CBC;
            aes.Padding = PaddingMode.PKCS7;
            // A wrong key or damaged ciphertext usually fails the padding check and throws a
            // CryptographicException.
            aes.IV = iv;
            using (var transform = aes.CreateDecryptor())
                return transform.TransformFinalBlock(cipher, 0, cipher.Length);
        }
    }
}
