using System;
using System.Collections.Generic;
using System.IO;
using TriLibCore;
using TriLibCore.Mappers;

/// <summary>Serves textures a model names from files held in memory (picked alongside it or read from its archive), keyed by file name.</summary>
public class InMemoryTextureMapper : TextureMapper
{
	public Dictionary<string, byte[]> Files;

	public static string ShortName(string path)
	{
		if (string.IsNullOrEmpty(path)) return path;
		int cut = Math.Max(path.LastIndexOf('/'), path.LastIndexOf('\\'));
		return cut >= 0 ? path.Substring(cut + 1) : path;
	}

	public override void Map(TextureLoadingContext textureLoadingContext)
	{
		if (Files == null || textureLoadingContext == null) return;
		string name = ShortName(textureLoadingContext.Texture?.Filename);
		if (string.IsNullOrEmpty(name)) return;
		foreach (var file in Files)
		{
			if (!string.Equals(ShortName(file.Key), name, StringComparison.OrdinalIgnoreCase) || file.Value == null) continue;
			textureLoadingContext.Stream = new MemoryStream(file.Value);
			textureLoadingContext.ResolvedFilename = file.Key;
			return;
		}
	}
}
