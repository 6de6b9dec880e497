// Stand-in for DOTween (DG.Tweening), written from the game's callers: tweens and sequences that really run
// over game time. Every tween plays as soon as it is made (Play() is allowed but not needed); a hidden
// DontDestroyOnLoad GameObject ("[DOTween]") advances them in its Update by Time.deltaTime x DOTween.timeScale.
// A tween reads its start value on its first step, eases (out-quad) to its end value and then completes; a
// tween whose target has been destroyed is dropped. In a sequence, Append starts after everything before it,
// Join with the last added tween, Insert at a given time; PrependInterval delays it all.
using System;
using System.Collections.Generic;
using DG.Tweening.Core;
using UnityEngine;
using UnityEngine.UI;

namespace DG
{
    // The game imports the bare namespace; this names the stand-in.
    public static class DOTweenStandIn
    {
        public const string Description = "DOTween stand-in: tweens run over game time, nothing is drawn";
    }
}

namespace DG.Tweening
{
    public enum RotateMode { Fast, FastBeyond360, WorldAxisAdd, LocalAxisAdd }

    public static class DOTween
    {
        public static float timeScale = 1f;

        internal static readonly List<Tween> running = new List<Tween>();

        public static Sequence Sequence() => Register(new Sequence());

        internal static T Register<T>(T tween) where T : Tween
        {
            DOTweenComponent.Ensure();
            running.Add(tween);
            return tween;
        }

        internal static void Step(float dt)
        {
            foreach (var t in running.ToArray())
                if (t.owner == null && !t.killed && !t.completed) t.Advance(dt);
            running.RemoveAll(t => t.owner != null || t.killed || t.completed);
        }
    }

    public abstract class Tween
    {
        internal object target;
        internal Sequence owner;
        internal bool started, completed, killed;
        internal float elapsed;

        internal abstract float Duration { get; }
        internal abstract void Goto(float time);

        internal void Advance(float dt)
        {
            elapsed += dt;
            Goto(elapsed);
        }

        internal void Kill(bool complete)
        {
            if (killed) return;
            if (complete && !completed) Goto(Duration);
            killed = true;
        }
    }

    public class Tweener : Tween
    {
        readonly float duration;
        readonly Action startup;
        readonly Action<float> apply;

        internal Tweener(object target, float duration, Action startup, Action<float> apply)
        {
            this.target = target;
            this.duration = Math.Max(0f, duration);
            this.startup = startup;
            this.apply = apply;
        }

        internal override float Duration => duration;

        internal override void Goto(float time)
        {
            if (killed || completed) return;
            if (target is UnityEngine.Object o && o == null) { killed = true; return; }
            if (!started) { started = true; startup(); }
            float p = duration <= 0f ? 1f : Math.Min(1f, Math.Max(0f, time / duration));
            apply(p * (2f - p));
            if (p >= 1f) completed = true;
        }

        internal static Tweener Make<T>(object target, Func<T> get, Action<T> set, T end, float duration, Func<T, T, float, T> lerp)
        {
            T start = default(T);
            return DOTween.Register(new Tweener(target, duration, () => start = get(), e => set(e >= 1f ? end : lerp(start, end, e))));
        }
    }

    public sealed class Sequence : Tween
    {
        struct Entry { public float at; public Tween tween; }

        readonly List<Entry> entries = new List<Entry>();
        float length, lastStart;

        internal override float Duration => length;

        internal void Add(float at, Tween tween)
        {
            if (tween == null || tween == this || tween.owner != null || started) return;
            tween.owner = this;
            int i = entries.Count;
            while (i > 0 && entries[i - 1].at > at) i--;
            entries.Insert(i, new Entry { at = at, tween = tween });
            lastStart = at;
            length = Math.Max(length, at + tween.Duration);
        }

        internal void Prepend(float interval)
        {
            if (started) return;
            for (int i = 0; i < entries.Count; i++) entries[i] = new Entry { at = entries[i].at + interval, tween = entries[i].tween };
            length += interval;
            lastStart += interval;
        }

        internal float End => length;
        internal float LastStart => lastStart;

        internal override void Goto(float time)
        {
            if (killed || completed) return;
            started = true;
            foreach (var e in entries)
                if (time >= e.at) e.tween.Goto(time - e.at);
            if (time >= length) completed = true;
        }
    }

    public static class TweenExtensions
    {
        /// <summary>
        /// Returns the tween unchanged, since nothing here pauses a tween; DOTween's Play resumes a
        /// tween that was created paused or was paused later.
        /// </summary>
        public static T Play<T>(this T t) where T : Tween => t;

        public static CustomYieldInstruction WaitForCompletion(this Tween t) => new WaitForTweenCompletion(t);

        sealed class WaitForTweenCompletion : CustomYieldInstruction
        {
            readonly Tween tween;
            public WaitForTweenCompletion(Tween tween) { this.tween = tween; }
            public override bool keepWaiting => tween != null && !tween.completed && !tween.killed;
        }
    }

    public static class TweenSettingsExtensions
    {
        public static Sequence Append(this Sequence s, Tween t) { s.Add(s.End, t); return s; }
        public static Sequence Join(this Sequence s, Tween t) { s.Add(s.LastStart, t); return s; }
        public static Sequence Insert(this Sequence s, float atPosition, Tween t) { s.Add(atPosition, t); return s; }
        public static Sequence PrependInterval(this Sequence s, float interval) { s.Prepend(interval); return s; }
    }

    static class Lerp
    {
        internal static float F(float a, float b, float p) => a + (b - a) * p;
        internal static Vector2 V2(Vector2 a, Vector2 b, float p) => new Vector2(F(a.x, b.x, p), F(a.y, b.y, p));
        internal static Vector3 V3(Vector3 a, Vector3 b, float p) => new Vector3(F(a.x, b.x, p), F(a.y, b.y, p), F(a.z, b.z, p));
        internal static Color C(Color a, Color b, float p) => new Color(F(a.r, b.r, p), F(a.g, b.g, p), F(a.b, b.b, p), F(a.a, b.a, p));

        // Unity's Euler angles (z, then x, then y), each in [0, 360).
        internal static Vector3 Euler(Quaternion q)
        {
            double m12 = 2 * (q.y * q.z - q.w * q.x), m10 = 2 * (q.x * q.y + q.w * q.z), m11 = 1 - 2 * (q.x * q.x + q.z * q.z);
            double m02 = 2 * (q.x * q.z + q.w * q.y), m22 = 1 - 2 * (q.x * q.x + q.y * q.y);
            double x = Math.Asin(Math.Max(-1, Math.Min(1, -m12))), y = Math.Atan2(m02, m22), z = Math.Atan2(m10, m11);
            return new Vector3(Deg(x), Deg(y), Deg(z));
        }

        static float Deg(double radians)
        {
            double d = radians * 180.0 / Math.PI % 360.0;
            return (float)(d < 0 ? d + 360.0 : d);
        }

        internal static float Shortest(float from, float to)
        {
            float d = (to - from) % 360f;
            if (d > 180f) d -= 360f; else if (d < -180f) d += 360f;
            return from + d;
        }
    }

    public static class ShortcutExtensions
    {
        public static Tweener DOScale(this Transform target, float endValue, float duration) =>
            Tweener.Make(target, () => target.localScale, v => target.localScale = v, new Vector3(endValue, endValue, endValue), duration, Lerp.V3);

        public static Tweener DOScaleX(this Transform target, float endValue, float duration) =>
            Tweener.Make(target, () => target.localScale.x, v => { var s = target.localScale; s.x = v; target.localScale = s; }, endValue, duration, Lerp.F);

        public static Tweener DOScaleY(this Transform target, float endValue, float duration) =>
            Tweener.Make(target, () => target.localScale.y, v => { var s = target.localScale; s.y = v; target.localScale = s; }, endValue, duration, Lerp.F);

        // FastBeyond360 turns through the whole angle (-7200 = 20 turns); Fast takes the shortest way per axis.
        public static Tweener DORotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
        {
            Vector3 start = default(Vector3), end = endValue;
            return DOTween.Register(new Tweener(target, duration,
                () =>
                {
                    start = Lerp.Euler(target.rotation);
                    // WorldAxisAdd and LocalAxisAdd both end at the start angles plus endValue in
                    // Euler angles here, whereas DOTween adds the rotation around the world or the
                    // local axes.
                    if (mode == RotateMode.Fast) end = new Vector3(Lerp.Shortest(start.x, endValue.x), Lerp.Shortest(start.y, endValue.y), Lerp.Shortest(start.z, endValue.z));
                    else if (mode != RotateMode.FastBeyond360) end = start + endValue;
                },
                e => target.rotation = Quaternion.Euler(e >= 1f ? end : Lerp.V3(start, end, e))));
        }

        // Kills the running tweens of this target (completing them first when asked); returns how many.
        public static int DOKill(this Component target, bool complete = false)
        {
            int n = 0;
            foreach (var t in DOTween.running.ToArray())
                if (ReferenceEquals(t.target, target) && t.owner == null && !t.killed && !t.completed) { t.Kill(complete); n++; }
            return n;
        }
    }

    public static class DOTweenModuleUI
    {
        public static Tweener DOColor(this Image target, Color endValue, float duration) =>
            Tweener.Make(target, () => target.color, v => target.color = v, endValue, duration, Lerp.C);

        public static Tweener DOColor(this RawImage target, Color endValue, float duration) =>
            Tweener.Make(target, () => target.color, v => target.color = v, endValue, duration, Lerp.C);

        public static Tweener DOFade(this Image target, float endValue, float duration) =>
            Tweener.Make(target, () => target.color.a, v => { var c = target.color; c.a = v; target.color = c; }, endValue, duration, Lerp.F);

        public static Tweener DOFade(this RawImage target, float endValue, float duration) =>
            Tweener.Make(target, () => target.color.a, v => { var c = target.color; c.a = v; target.color = c; }, endValue, duration, Lerp.F);

        public static Tweener DOFade(this CanvasGroup target, float endValue, float duration) =>
            Tweener.Make(target, () => target.alpha, v => target.alpha = v, endValue, duration, Lerp.F);

        public static Tweener DOFillAmount(this Image target, float endValue, float duration) =>
            Tweener.Make(target, () => target.fillAmount, v => target.fillAmount = v, Math.Max(0f, Math.Min(1f, endValue)), duration, Lerp.F);

        public static Tweener DOAnchorPos(this RectTransform target, Vector2 endValue, float duration, bool snapping = false) =>
            Tweener.Make(target, () => target.anchoredPosition, v => target.anchoredPosition = Snap(v, snapping), endValue, duration, Lerp.V2);

        public static Tweener DOAnchorPosX(this RectTransform target, float endValue, float duration, bool snapping = false) =>
            Tweener.Make(target, () => target.anchoredPosition.x, v => { var a = target.anchoredPosition; a.x = snapping ? (float)Math.Round(v) : v; target.anchoredPosition = a; }, endValue, duration, Lerp.F);

        public static Tweener DOAnchorPosY(this RectTransform target, float endValue, float duration, bool snapping = false) =>
            Tweener.Make(target, () => target.anchoredPosition.y, v => { var a = target.anchoredPosition; a.y = snapping ? (float)Math.Round(v) : v; target.anchoredPosition = a; }, endValue, duration, Lerp.F);

        public static Tweener DOSizeDelta(this RectTransform target, Vector2 endValue, float duration, bool snapping = false) =>
            Tweener.Make(target, () => target.sizeDelta, v => target.sizeDelta = Snap(v, snapping), endValue, duration, Lerp.V2);

        static Vector2 Snap(Vector2 v, bool snapping) => snapping ? new Vector2((float)Math.Round(v.x), (float)Math.Round(v.y)) : v;
    }
}

namespace DG.Tweening.Core
{
    // The hidden object that advances every running tween once a frame, in its Update.
    public class DOTweenComponent : MonoBehaviour
    {
        static DOTweenComponent instance;

        internal static void Ensure()
        {
            if (instance != null) return;
            // A destroyed driver (the engine was reset) takes its tweens and time scale with it.
            if (!ReferenceEquals(instance, null)) Forget();
            var go = new GameObject("[DOTween]");
            DontDestroyOnLoad(go);
            instance = go.AddComponent<DOTweenComponent>();
        }

        static void Forget()
        {
            DOTween.running.Clear();
            DOTween.timeScale = 1f;
        }

        void Update() => DOTween.Step(Time.deltaTime * DOTween.timeScale);

        void OnDestroy()
        {
            if (ReferenceEquals(instance, this)) { Forget(); instance = null; }
        }
    }
}
