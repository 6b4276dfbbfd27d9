/*
 * Keeps one hidden helper object alive across scene loads and gives two ways to get data. The
 * static FetchAsync downloads a URL and returns the body bytes. The message handlers take a text
 * message, decode the part after the first '|' from base64, and pass the image bytes to
 * PreviewOverlay.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Cysharp.Threading.Tasks;
using UnityEngine;
using UnityEngine.Networking;

public class ProgressiveFetch : MonoBehaviour
{
    private const string GoName = "__DorvilinProgressiveFetch";
    private static ProgressiveFetch _instance;
    private static ProgressiveFetch Instance
    {
        get
        {
            // Unity's overloaded == makes a destroyed component compare equal to null, so a
            // destroyed helper is recreated on next access.
            if (_instance == null)
            {
                var go = new GameObject(GoName);
                DontDestroyOnLoad(go);
                _instance = go.AddComponent<ProgressiveFetch>();
            }
            return _instance;
        }
    }

    private static int _nextHandle = 1;
    private readonly Dictionary<int, UniTaskCompletionSource<byte[]>> _pending = new();

    public static async UniTask<byte[]> FetchAsync(string url, CancellationToken ct)
    {
        using var request = UnityWebRequest.Get(url);
        // If ct is cancelled the await throws, and the using declaration still disposes the
        // request.
        await request.SendWebRequest().WithCancellation(ct);
        if (request.result != UnityWebRequest.Result.Success)
            throw new Exception($"Failed to download '{url}': {request.error}");
        return request.downloadHandler.data;
    }

    public void OnPreviewMsg(string msg)
    {
        // Anything before the first '|' is ignored, and a message with no '|' is dropped without a
        // log.
        var separator = msg.IndexOf('|');
        if (separator < 0) return;
        try
        {
            var bytes = Convert.FromBase64String(msg.Substring(separator + 1));
            PreviewOverlay.Show(bytes);
        }
        catch (Exception ex)
        {
            // Bad base64, and any exception thrown by PreviewOverlay.Show, becomes a warning here
            // instead of escaping the message handler.
            Debug.LogWarning($"[ProgressiveFetch] preview decode failed: {ex.Message}");
        }
    }

    public void OnDoneMsg(string msg) { }
}
