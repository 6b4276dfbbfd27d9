/*
 * Stores byte arrays on disk in a blobs folder under the persistent data path, addressed by
 * arbitrary string keys. Each key maps to a SHA-1 hex file name: the data goes in a .blob file and
 * the key text in a matching .key file, which KeysAsync reads back because the hash cannot be
 * turned back into the key. File work runs synchronously, and the async methods yield before
 * returning. Failures come back as status values, null, false, zero or partial lists rather than
 * as exceptions.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Cysharp.Threading.Tasks;
using UnityEngine;

public static class BlobStore
{
	public enum Status
	{
		Ok = 0,
		Error = 1,
		QuotaExceeded = 2
	}

	public struct Result
	{
		public Status Status;

		public byte[] Bytes;

		public int Len;

		public bool Ok => Status == Status.Ok;
	}

	private static string _root;

	/// <summary>
	/// Resolved on first use and cached for later calls.
	/// </summary>
	private static string Root
	{
		get
		{
			if (_root == null)
			{
				_root = Path.Combine(Application.persistentDataPath, "blobs");
			}
			return _root;
		}
	}

	/// <summary>
	/// Twenty hash bytes become forty lowercase hex characters, giving a fixed-length file name for
	/// any key whatever characters it holds.
	/// </summary>
	private static string HashOf(string key)
	{
		using SHA1 sha = SHA1.Create();
		byte[] hash = sha.ComputeHash(Encoding.UTF8.GetBytes(key));
		StringBuilder sb = new StringBuilder(hash.Length * 2);
		for (int i = 0; i < hash.Length; i++)
		{
			sb.Append(hash[i].ToString("x2"));
		}
		return sb.ToString();
	}

	private static string PathFor(string key)
	{
		return Path.Combine(Root, HashOf(key) + ".blob");
	}

	private static string KeyPathFor(string key)
	{
		return Path.Combine(Root, HashOf(key) + ".key");
	}

	/// <summary>
	/// Bytes go to a .tmp file first, and the existing file is removed only after that write
	/// finishes, just before the move puts the new file in its place.
	/// </summary>
	private static void WriteAtomic(string path, byte[] bytes)
	{
		string tmp = path + ".tmp";
		File.WriteAllBytes(tmp, bytes);
		if (File.Exists(path))
		{
			File.Delete(path);
		}
		File.Move(tmp, path);
	}

	public static void RequestPersistence()
	{
	}

	public static async UniTask<Status> PutAsync(string key, byte[] bytes)
	{
		if (string.IsNullOrEmpty(key) || bytes == null)
		{
			return Status.Error;
		}
		try
		{
			Directory.CreateDirectory(Root);
			// Data is written before the key file, so a key shows up in KeysAsync only once its
			// blob is in place.
			WriteAtomic(PathFor(key), bytes);
			WriteAtomic(KeyPathFor(key), Encoding.UTF8.GetBytes(key));
			await UniTask.Yield();
			return Status.Ok;
		}
		catch (IOException ex)
		{
			Debug.LogWarning("[BlobStore] put failed: " + ex.Message);
			// Only IO failures can map to QuotaExceeded; every other exception gives Error.
			return IsDiskFull(ex) ? Status.QuotaExceeded : Status.Error;
		}
		catch (Exception ex)
		{
			Debug.LogWarning("[BlobStore] put failed: " + ex.Message);
			return Status.Error;
		}
	}

	public static async UniTask<byte[]> GetAsync(string key)
	{
		if (string.IsNullOrEmpty(key))
		{
			return null;
		}
		try
		{
			string file = PathFor(key);
			await UniTask.Yield();
			// A missing file and a failed read both give null.
			return File.Exists(file) ? File.ReadAllBytes(file) : null;
		}
		catch
		{
			return null;
		}
	}

	public static async UniTask<bool> DeleteAsync(string key)
	{
		if (string.IsNullOrEmpty(key))
		{
			return false;
		}
		try
		{
			string file = PathFor(key);
			string keyFile = KeyPathFor(key);
			if (File.Exists(file))
			{
				File.Delete(file);
			}
			if (File.Exists(keyFile))
			{
				File.Delete(keyFile);
			}
			await UniTask.Yield();
			// Reports true even when neither file existed.
			return true;
		}
		catch
		{
			return false;
		}
	}

	public static async UniTask<int> DeletePrefixAsync(string prefix)
	{
		// An empty prefix deletes nothing, even though KeysAsync would list every key for it.
		if (string.IsNullOrEmpty(prefix))
		{
			return 0;
		}
		int count = 0;
		foreach (string key in await KeysAsync(prefix))
		{
			if (await DeleteAsync(key))
			{
				count++;
			}
		}
		return count;
	}

	public static async UniTask<List<string>> KeysAsync(string prefix)
	{
		List<string> list = new List<string>();
		try
		{
			if (!Directory.Exists(Root))
			{
				await UniTask.Yield();
				return list;
			}
			foreach (string keyFile in Directory.GetFiles(Root, "*.key"))
			{
				string key;
				try
				{
					key = Encoding.UTF8.GetString(File.ReadAllBytes(keyFile));
				}
				catch
				{
					continue;
				}
				// Unreadable or empty key files are skipped; matching is an ordinal prefix test,
				// and an empty prefix matches every key.
				if (!string.IsNullOrEmpty(key) && (string.IsNullOrEmpty(prefix) || key.StartsWith(prefix, StringComparison.Ordinal)))
				{
					list.Add(key);
				}
			}
			await UniTask.Yield();
			return list;
		}
		catch
		{
			return list;
		}
	}

	private static bool IsDiskFull(IOException e)
	{
		// Takes the low 16 bits of the exception's HRESULT and compares them with two error codes.
		int code = System.Runtime.InteropServices.Marshal.GetHRForException(e) & 0xFFFF;
		return code == 39 || code == 112;
	}

	public static async UniTask<(long used, long available)> EstimateAsync()
	{
		long used = 0L;
		long free = 0L;
		try
		{
			if (Directory.Exists(Root))
			{
				string[] files = Directory.GetFiles(Root, "*.blob");
				foreach (string fileName in files)
				{
					used += new FileInfo(fileName).Length;
				}
			}
		}
		catch
		{
		}
		try
		{
			string pathRoot = Path.GetPathRoot(Root);
			free = new DriveInfo(pathRoot).AvailableFreeSpace;
		}
		catch
		{
		}
		await UniTask.Yield();
		// Available is used plus free disk space, so 10 MB of blobs on a drive with 90 MB free
		// reports 100 MB; either figure stays 0 if its lookup throws.
		return (used: used, available: used + free);
	}
}
