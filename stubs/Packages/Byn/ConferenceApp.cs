// Stand-in for WebRTC Video Chat's Byn.Unity.Examples.ConferenceApp: the conference events the project listens to (no WebRTC here).
using System;
using UnityEngine;

namespace Byn.Unity.Examples
{
    public class ConferenceApp : MonoBehaviour
    {
#pragma warning disable CS0067 // raised by the video chat, which isn't here; the project only subscribes
        public event Action<string, bool> VideoStateChanged;
        public event Action<string, int> MicStateChanged;
        public event Action ExitedChat;
        public event Action<string> UserEntered, UserExited;
    }
}
