using System;
using System.Net.Http;
using UnityEngine;

namespace DORVILIN.LocalHub.Connection
{
	public partial class ConnectionController
	{
		// Service that answers this machine's public address as plain text; none set: the loopback address.
		[SerializeField] private string globalIPLookupUrl = "";

		private string GetGlobalIPAddress()
		{
			if (string.IsNullOrEmpty(globalIPLookupUrl)) return "127.0.0.1";
			try
			{
				using var http = new HttpClient { Timeout = TimeSpan.FromSeconds(5) };
				_globalIP = http.GetStringAsync(globalIPLookupUrl).GetAwaiter().GetResult().Trim();
				return _globalIP;
			}
			catch (Exception e)
			{
				Debug.LogWarning($"Global IP lookup failed: {e.Message}");
				return "127.0.0.1";
			}
		}
	}
}
