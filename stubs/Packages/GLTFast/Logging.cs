// Stand-in for glTFast's logging (GLTFast.Logging): ICodeLogger and the CollectingLogger that keeps every message.
using System.Collections.Generic;
using UnityEngine;

namespace GLTFast.Logging
{
    public interface ICodeLogger
    {
        void Error(string message);
        void Warning(string message);
        void Info(string message);
    }

    public class LogItem
    {
        public LogType Type;
        public string Message;
        public override string ToString() => Type + ": " + Message;
    }

    public class CollectingLogger : ICodeLogger
    {
        public List<LogItem> Items { get; } = new List<LogItem>();
        public void Error(string message) => Items.Add(new LogItem { Type = LogType.Error, Message = message });
        public void Warning(string message) => Items.Add(new LogItem { Type = LogType.Warning, Message = message });
        public void Info(string message) => Items.Add(new LogItem { Type = LogType.Log, Message = message });
    }
}
