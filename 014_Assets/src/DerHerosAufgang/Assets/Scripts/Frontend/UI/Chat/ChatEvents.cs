/*
 * A static hub that passes received chat lines to UI listeners, plus an immutable record of one
 * line with its time. RaiseMessageReceived calls every subscriber synchronously, and does nothing
 * when there are none.
 */
using System;

namespace DORVILIN.Chat
{
    public static class ChatEvents
    {
        public static event Action<int, string, string> MessageReceived;

        public static void RaiseMessageReceived(int senderNetworkId, string nickname, string message) => MessageReceived?.Invoke(senderNetworkId, nickname, message);
    }

    public class ChatMessage
    {
        public readonly int SenderNetworkId;
        public readonly string Nickname;
        public readonly string Message;
        public readonly double Time;

        public ChatMessage(int senderNetworkId, string nickname, string message, double time)
        {
            SenderNetworkId = senderNetworkId;
            Nickname = nickname;
            Message = message;
            Time = time;
        }
    }
}
