// Stand-in for UniTask's UnityWebRequestException: what awaiting a UnityWebRequest that ends in an error throws.
using System;
using UnityEngine.Networking;

namespace Cysharp.Threading.Tasks
{
    public class UnityWebRequestException : Exception
    {
        public UnityWebRequestException(UnityWebRequest unityWebRequest)
            : base(unityWebRequest.error)
        {
            Error = unityWebRequest.error;
            ResponseCode = unityWebRequest.responseCode;
            Text = unityWebRequest.downloadHandler?.text;
        }

        public string Error { get; }
        public long ResponseCode { get; }
        public string Text { get; }
    }
}
