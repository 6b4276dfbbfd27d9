/*
 * Every public method reads chunks through one lazy iterator that checks each chunk against both
 * the header's declared length and the array size. Extraction copies the first matching chunk,
 * stripping rebuilds the file without any matching chunk, and appending adds a padded chunk at the
 * end. Both writers then patch the total length at byte 8 of the header.
 */
using System;
using System.Collections.Generic;

/// <summary>Reads, strips and appends extra chunks of a GLB 2.0 file (12-byte header, then length/type/data chunks padded to 4 bytes).</summary>
public static class GlbChunkUtil
{
	private const uint Magic = 0x46546C67; // "glTF"

	public static bool TryExtract(byte[] glb, uint chunkType, out byte[] payload)
	{
		payload = null;
		foreach (var (type, start, length) in Chunks(glb))
		{
			if (type != chunkType) continue;
			payload = new byte[length];
			Array.Copy(glb, start, payload, 0, length);
			return true;
		}
		return false;
	}

	public static byte[] Strip(byte[] glb, uint chunkType)
	{
		if (!IsGlb(glb)) return glb;
		var output = new List<byte>(glb.Length);
		for (int i = 0; i < 12; i++) output.Add(glb[i]);
		foreach (var (type, start, length) in Chunks(glb))
			if (type != chunkType)
				for (int i = start - 8; i < start + length; i++) output.Add(glb[i]);
		var result = output.ToArray();
		WriteU32(result, 8, (uint)result.Length);
		return result;
	}

	public static byte[] Append(byte[] glb, uint chunkType, byte[] payload)
	{
		if (!IsGlb(glb) || payload == null) return glb;
		// Rounds the payload length up to a multiple of 4: 5 becomes 8, and 8 stays 8.
		int padded = (payload.Length + 3) & ~3;
		var result = new byte[glb.Length + 8 + padded];
		Array.Copy(glb, result, glb.Length);
		WriteU32(result, glb.Length, (uint)padded);
		WriteU32(result, glb.Length + 4, chunkType);
		Array.Copy(payload, 0, result, glb.Length + 8, payload.Length);
		WriteU32(result, 8, (uint)result.Length);
		return result;
	}

	private static bool IsGlb(byte[] data) => data != null && data.Length >= 12 && ReadU32(data, 0) == Magic;

	private static IEnumerable<(uint type, int start, int length)> Chunks(byte[] glb)
	{
		if (!IsGlb(glb)) yield break;
		// Taking the smaller of the array size and the declared length keeps reads inside both.
		int end = (int)Math.Min((uint)glb.Length, ReadU32(glb, 8));
		int pos = 12;
		while (pos + 8 <= end)
		{
			int length = (int)ReadU32(glb, pos);
			uint type = ReadU32(glb, pos + 4);
			// A stored length above int.MaxValue casts to a negative number; either that or an
			// overrun ends the walk.
			if (length < 0 || pos + 8 + length > end) yield break;
			yield return (type, pos + 8, length);
			pos += 8 + length;
		}
	}

	/// <summary>
	/// Reads little-endian, as GLB stores its integers.
	/// </summary>
	private static uint ReadU32(byte[] d, int o) => (uint)(d[o] | (d[o + 1] << 8) | (d[o + 2] << 16) | (d[o + 3] << 24));

	private static void WriteU32(byte[] d, int o, uint v)
	{
		d[o] = (byte)v; d[o + 1] = (byte)(v >> 8); d[o + 2] = (byte)(v >> 16); d[o + 3] = (byte)(v >> 24);
	}
}
