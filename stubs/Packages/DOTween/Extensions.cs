// Stand-in for DOTween's settings/control extensions and the DO* shortcuts the project calls.
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween { if (t != null) t.ease = ease; return t; }
        /// <summary>
        /// The loopType argument is ignored in this stub, so every loop restarts from the start,
        /// unlike DOTween, where Yoyo and Incremental change how each loop runs.
        /// </summary>
        public static T SetLoops<T>(this T t, int loops, LoopType loopType = LoopType.Restart) where T : Tween { if (t != null) t.loops = loops == 0 ? 1 : loops; return t; }
        public static T SetUpdate<T>(this T t, bool isIndependentUpdate) where T : Tween { if (t != null) t.independent = isIndependentUpdate; return t; }
        public static T SetAutoKill<T>(this T t, bool autoKillOnCompletion = true) where T : Tween { if (t != null) t.autoKill = autoKillOnCompletion; return t; }
        /// <summary>
        /// The behaviour argument is ignored here, unlike DOTween, where it chooses whether the
        /// tween is killed, paused, completed or rewound when the linked object is disabled or
        /// destroyed.
        /// </summary>
        public static T SetLink<T>(this T t, GameObject gameObject, LinkBehaviour behaviour = LinkBehaviour.KillOnDestroy) where T : Tween
        {
            if (t != null && gameObject != null) { t.link = gameObject; t.hasLink = true; }
            return t;
        }
        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween { if (t != null) t.onComplete = action; return t; }
        public static T OnUpdate<T>(this T t, TweenCallback action) where T : Tween { if (t != null) t.onUpdate = action; return t; }

        public static Sequence Append(this Sequence s, Tween t) => s.Add(s.duration, t, null);
        public static Sequence Join(this Sequence s, Tween t) => s.Add(s.LastInsert, t, null);
        public static Sequence AppendCallback(this Sequence s, TweenCallback callback) => s.Add(s.duration, null, callback);
        public static Sequence AppendInterval(this Sequence s, float interval) { s.Interval(interval); return s; }
    }

    public static class TweenExtensions
    {
        public static T Play<T>(this T t) where T : Tween { if (t != null && t.active && !t.inSequence) t.playing = true; return t; }
        public static T Pause<T>(this T t) where T : Tween { if (t != null) t.playing = false; return t; }
        public static bool IsActive(this Tween t) => t != null && t.active;
        public static void Kill(this Tween t, bool complete = false)
        {
            if (t == null || !t.active) return;
            if (complete) t.Complete();
            t.active = false;
            (t as Sequence)?.KillChildren();
        }
    }

    public static class ShortcutExtensions
    {
        // A tween that reads its start value when it first runs, then sets value(start, eased time) each step.
        internal static Tweener Make<T>(Object target, float duration, System.Func<T> get, System.Action<T> set, System.Func<T, float, T> value)
        {
            T from = default;
            return new Tweener(target, duration, () => from = get(), f => set(value(from, f)));
        }

        static float Punch(float f, int vibrato, float elasticity) => (1f - f) * Mathf.Sin(f * Mathf.PI * Mathf.Max(1, vibrato)) * Mathf.Lerp(1f, 1f - f, Mathf.Clamp01(elasticity));

        public static Tweener DOFade(this CanvasGroup target, float endValue, float duration)
            => Make(target, duration, () => target.alpha, v => target.alpha = v, (a, f) => Mathf.LerpUnclamped(a, endValue, f));

        public static Tweener DOFade(this Graphic target, float endValue, float duration)
            => Make(target, duration, () => target.color.a, v => { var c = target.color; c.a = v; target.color = c; }, (a, f) => Mathf.LerpUnclamped(a, endValue, f));

        public static Tweener DOColor(this Graphic target, Color endValue, float duration)
            => Make(target, duration, () => target.color, v => target.color = v, (a, f) => Color.LerpUnclamped(a, endValue, f));

        public static Tweener DOScale(this Transform target, Vector3 endValue, float duration)
            => Make(target, duration, () => target.localScale, v => target.localScale = v, (a, f) => Vector3.LerpUnclamped(a, endValue, f));

        public static Tweener DOScale(this Transform target, float endValue, float duration) => target.DOScale(new Vector3(endValue, endValue, endValue), duration);

        public static Tweener DOScaleY(this Transform target, float endValue, float duration)
            => Make(target, duration, () => target.localScale.y, v => { var s = target.localScale; s.y = v; target.localScale = s; }, (a, f) => Mathf.LerpUnclamped(a, endValue, f));

        public static Tweener DOLocalRotateQuaternion(this Transform target, Quaternion endValue, float duration)
            => Make(target, duration, () => target.localRotation, v => target.localRotation = v, (a, f) => Quaternion.SlerpUnclamped(a, endValue, f));

        public static Tweener DOPunchScale(this Transform target, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1f)
            => Make(target, duration, () => target.localScale, v => target.localScale = v, (a, f) => a + punch * Punch(f, vibrato, elasticity)).SetEase(Ease.Linear);

        public static Tweener DOPunchRotation(this Transform target, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1f)
            => Make(target, duration, () => target.localRotation, v => target.localRotation = v, (a, f) => a * Quaternion.Euler(punch * Punch(f, vibrato, elasticity))).SetEase(Ease.Linear);

        public static Tweener DOAnchorPos(this RectTransform target, Vector2 endValue, float duration, bool snapping = false)
            => Make(target, duration, () => target.anchoredPosition, v => target.anchoredPosition = v, (a, f) => Snap(Vector2.LerpUnclamped(a, endValue, f), snapping && f < 1f));

        public static Tweener DOPunchAnchorPos(this RectTransform target, Vector2 punch, float duration, int vibrato = 10, float elasticity = 1f, bool snapping = false)
            => Make(target, duration, () => target.anchoredPosition, v => target.anchoredPosition = v, (a, f) => Snap(a + punch * Punch(f, vibrato, elasticity), snapping)).SetEase(Ease.Linear);

        static Vector2 Snap(Vector2 v, bool snap) => snap ? new Vector2(Mathf.Round(v.x), Mathf.Round(v.y)) : v;

        public static int DOKill(this Component target, bool complete = false) => DOTween.Kill(target, complete);
    }
}
