// Stand-in for DOTween (DG.Tweening): tweens and sequences advanced by the frame loop, ending exactly on their targets.
using System;
using System.Collections.Generic;
using DG.Tweening.Core;
using UnityEngine;

namespace DG.Tweening.Core
{
    public delegate T DOGetter<out T>();
    public delegate void DOSetter<in T>(T pNewValue);
}

namespace DG.Tweening.Plugins.Options
{
    public struct FloatOptions { }
}

namespace DG.Tweening
{
    public enum Ease { Linear, InOutSine, InQuad, OutQuad, InCubic, OutCubic, InOutCubic, InBack, OutBack }
    public enum LoopType { Restart }
    public enum LinkBehaviour { KillOnDestroy }
    public delegate void TweenCallback();
    public delegate void TweenCallback<in T>(T value);

    public abstract class Tween
    {
        internal float duration, position;
        internal int loops = 1, doneLoops;
        internal Ease ease = Ease.OutQuad;
        internal bool independent, autoKill = true, playing = true, active = true, inSequence, hasLink, finished;
        internal object target;
        internal GameObject link;
        internal TweenCallback onComplete, onUpdate;

        internal float Full => duration * Math.Max(1, loops);
        internal abstract void Goto(float time);
        internal abstract void Rewind();

        internal void Update(float dt)
        {
            if (!playing || finished) return;
            position += dt;
            if (duration <= 0) { Goto(0); End(); return; }
            bool ends = loops >= 0 && position >= duration * Math.Max(1, loops);
            int loop = ends ? Math.Max(1, loops) - 1 : (int)(position / duration);
            while (doneLoops < loop && active) { Goto(duration); Rewind(); doneLoops++; }
            if (!active) return;
            Goto(ends ? duration : position - loop * duration);
            onUpdate?.Invoke();
            if (ends && active) End();
        }

        internal void End()
        {
            finished = true; playing = false;
            onComplete?.Invoke();
            if (autoKill) active = false;
        }

        internal void Complete()
        {
            if (!active || finished) return;
            while (loops > 0 && doneLoops < loops - 1) { Goto(duration); Rewind(); doneLoops++; }
            Goto(duration);
            End();
        }
    }

    public class Tweener : Tween
    {
        readonly Action capture;
        readonly Action<float> apply;
        bool started;

        internal Tweener(object target, float duration, Action capture, Action<float> apply)
        {
            this.target = target; this.duration = duration; this.capture = capture; this.apply = apply;
            DOTween.Add(this);
        }

        internal override void Goto(float time)
        {
            if (!started) { capture?.Invoke(); started = true; }
            apply(Easing.Eval(ease, duration <= 0 ? 1f : Mathf.Clamp01(time / duration)));
        }

        internal override void Rewind() { if (started) apply(0f); }
    }

    public sealed class Sequence : Tween
    {
        sealed class Item { public float at; public Tween tween; public TweenCallback callback; public bool done; }
        readonly List<Item> items = new List<Item>();

        internal Sequence() { ease = Ease.Linear; DOTween.Add(this); }

        internal Sequence Add(float at, Tween t, TweenCallback cb)
        {
            if (t != null) { t.inSequence = true; t.playing = false; }
            else if (cb == null) return this;
            items.Add(new Item { at = at, tween = t, callback = cb });
            LastInsert = at;
            duration = Math.Max(duration, at + (t?.Full ?? 0f));
            return this;
        }

        internal void Interval(float d) => duration += Math.Max(0f, d);

        internal override void Goto(float time)
        {
            float t = ease == Ease.Linear || duration <= 0 ? time : duration * Easing.Eval(ease, time / duration);
            foreach (var it in items.ToArray())
            {
                if (!active) return;
                if (it.done || t < it.at) continue;
                if (it.callback != null) { it.done = true; it.callback(); continue; }
                if (!it.tween.active) continue;
                // Nested tweens move only through Goto, so their OnUpdate callbacks never fire
                // inside a sequence here, while their OnComplete still fires two lines below;
                // DOTween also calls OnUpdate for tweens nested in a sequence.
                float local = Math.Min(t - it.at, it.tween.Full);
                it.tween.Goto(it.tween.duration <= 0 ? 0 : local >= it.tween.Full ? it.tween.duration : local % it.tween.duration);
                if (local >= it.tween.Full) { it.done = true; it.tween.onComplete?.Invoke(); }
            }
        }

        internal override void Rewind()
        {
            for (int i = items.Count - 1; i >= 0; i--)
            {
                items[i].done = false;
                if (items[i].tween != null && items[i].tween.active) items[i].tween.Rewind();
            }
        }

        internal float LastInsert { get; private set; }
        internal void KillChildren() { foreach (var it in items) if (it.tween != null) it.tween.active = false; }
    }

    public static class DOTween
    {
        static readonly List<Tween> tweens = new List<Tween>();
        static DOTween() { EngineLoop.AfterLateUpdate += () => Tick(Time.deltaTime, Time.unscaledDeltaTime); }

        internal static void Add(Tween t) => tweens.Add(t);

        public static Sequence Sequence() => new Sequence();

        public static Tweener To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration)
            => ShortcutExtensions.Make(null, duration, getter.Invoke, setter.Invoke, (a, f) => Mathf.LerpUnclamped(a, endValue, f));

        public static Tweener To(DOGetter<Vector3> getter, DOSetter<Vector3> setter, Vector3 endValue, float duration)
            => ShortcutExtensions.Make(null, duration, getter.Invoke, setter.Invoke, (a, f) => Vector3.LerpUnclamped(a, endValue, f));

        internal static int Kill(object target, bool complete)
        {
            int n = 0;
            foreach (var t in tweens.ToArray())
                if (t.active && !t.inSequence && ReferenceEquals(t.target, target)) { t.Kill(complete); n++; }
            return n;
        }

        // Advances every playing tween by one frame; called from the engine's frame loop.
        public static void Tick(float deltaTime, float unscaledDeltaTime)
        {
            foreach (var t in tweens.ToArray())
            {
                if (!t.active || t.inSequence) continue;
                if (t.hasLink && t.link == null || t.target is UnityEngine.Object o && o == null) { t.Kill(); continue; }
                t.Update(t.independent ? unscaledDeltaTime : deltaTime);
            }
            tweens.RemoveAll(t => !t.active || t.inSequence);
        }
    }

    public static class DOVirtual
    {
        public static Tweener Float(float from, float to, float duration, TweenCallback<float> onVirtualUpdate)
            => new Tweener(null, duration, null, f => onVirtualUpdate(Mathf.LerpUnclamped(from, to, f)));
    }

    static class Easing
    {
        const float S = 1.70158f;
        public static float Eval(Ease e, float t)
        {
            if (t >= 1f) return 1f;
            if (t <= 0f) return 0f;
            switch (e)
            {
                case Ease.InOutSine: return -(MathF.Cos(MathF.PI * t) - 1f) / 2f;
                case Ease.InQuad: return t * t;
                case Ease.OutQuad: return 1f - (1f - t) * (1f - t);
                case Ease.InCubic: return t * t * t;
                case Ease.OutCubic: return 1f - MathF.Pow(1f - t, 3f);
                case Ease.InOutCubic: return t < 0.5f ? 4f * t * t * t : 1f - MathF.Pow(-2f * t + 2f, 3f) / 2f;
                case Ease.InBack: return (S + 1f) * t * t * t - S * t * t;
                case Ease.OutBack: return 1f + (S + 1f) * MathF.Pow(t - 1f, 3f) + S * MathF.Pow(t - 1f, 2f);
                default: return t;
            }
        }
    }
}
