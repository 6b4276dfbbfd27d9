// Stand-in for Unity's coroutine scheduler and yield instructions (Coroutine, WaitForSeconds, WaitForEndOfFrame, AsyncOperation): plain managed replacement.
using System;
using System.Collections;
using System.Collections.Generic;
namespace UnityEngine
{
    public class YieldInstruction { }
    public sealed class WaitForSeconds : YieldInstruction { internal readonly float m_Seconds; public WaitForSeconds(float seconds) { m_Seconds = seconds; } }
    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public class AsyncOperation : YieldInstruction
    {
        bool m_Done; Action<AsyncOperation> m_Completed;
        public bool isDone => m_Done;
        public float progress { get; internal set; }
        public event Action<AsyncOperation> completed { add { if (m_Done) value(this); else m_Completed += value; } remove => m_Completed -= value; }
        internal void Complete() { if (m_Done) return; m_Done = true; progress = 1f; var c = m_Completed; m_Completed = null; c?.Invoke(this); }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal static readonly List<Coroutine> s_All = new();
        internal MonoBehaviour m_Owner;
        readonly Stack<IEnumerator> m_Stack = new();
        object m_Wait; float m_Until; bool m_Done; int m_Frame;
        internal static Coroutine Start(MonoBehaviour owner, IEnumerator e)
        {
            var c = new Coroutine { m_Owner = owner };
            c.m_Stack.Push(e);
            s_All.Add(c);
            c.Step();
            return c;
        }
        internal void Stop() { m_Done = true; m_Stack.Clear(); s_All.Remove(this); }
        bool Ready(bool endOfFrame)
        {
            switch (m_Wait)
            {
                case WaitForEndOfFrame: return endOfFrame;
                case WaitForSeconds: return !endOfFrame && Time.time >= m_Until;
                case Coroutine c: return c.m_Done;
                case AsyncOperation op: return op.isDone;
                default: return !endOfFrame && m_Frame < Time.frameCount;
            }
        }
        void Step()
        {
            m_Frame = Time.frameCount;
            while (!m_Done && m_Stack.Count > 0)
            {
                var top = m_Stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception ex) { Debug.LogException(ex, m_Owner); Stop(); return; }
                if (m_Done) return;
                if (!more) { m_Stack.Pop(); continue; }
                var y = top.Current;
                if (y is IEnumerator nested) { m_Stack.Push(nested); continue; }
                if (y is Coroutine c && c.m_Done) continue;
                if (y is AsyncOperation op && op.isDone) continue;
                m_Wait = y;
                if (y is WaitForSeconds w) m_Until = Time.time + w.m_Seconds;
                return;
            }
            if (!m_Done) Stop();
        }
        internal static void Resume(bool endOfFrame)
        {
            foreach (var c in s_All.ToArray())
            {
                if (c.m_Done || !c.m_Owner || !c.Ready(endOfFrame)) continue;
                c.m_Wait = null;
                c.Step();
            }
        }
    }
}
