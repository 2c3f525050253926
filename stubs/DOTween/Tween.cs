// Stand-in for DOTween's tween core (not DOTween's code), written from the game's callers: a small
// working tween engine driven by the engine stand-in's frame loop. A tween waits its delay, takes its
// start value when it starts (or at once with From()), moves its target's value over scaled time
// (unscaled with SetUpdate(true)) along its ease, then calls OnComplete. A tween whose target object
// is destroyed is killed without callback.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Object = UnityEngine.Object;

namespace DG.Tweening
{
    public delegate void TweenCallback();

    /// <summary>Ease families, each in, out and in-out; Unset is the default ease (OutQuad).</summary>
    public enum Ease
    {
        Unset,
        InSine, OutSine, InOutSine,
        InQuad, OutQuad, InOutQuad,
        InCubic, OutCubic, InOutCubic,
        InQuart, OutQuart, InOutQuart,
        InCirc, OutCirc, InOutCirc,
        InElastic, OutElastic, InOutElastic,
        InBack, OutBack, InOutBack,
        InBounce, OutBounce, InOutBounce
    }

    public abstract class Tween
    {
        internal object target;
        internal float duration;
        internal float delay;
        internal float elapsed;
        internal bool unscaled;
        internal bool started;
        internal bool killed;
        internal Ease ease = Ease.Unset;
        internal TweenCallback onComplete;

        /// <summary>Takes the start value from the target.</summary>
        internal abstract void Begin();

        /// <summary>Sets the target's value at the eased progress (0 = start, 1 = end).</summary>
        internal abstract void Apply(float progress);

        /// <summary>Advances by dt seconds; true once it has ended.</summary>
        internal bool Step(float dt)
        {
            if (delay > 0f)
            {
                delay -= dt;
                if (delay > 0f) return false;
                dt = -delay;
                delay = 0f;
            }
            if (!started)
            {
                started = true;
                Begin();
            }
            elapsed += dt;
            float t = duration <= 0f ? 1f : Mathf.Clamp01(elapsed / duration);
            Apply(Easing.Evaluate(ease, t));
            return t >= 1f;
        }

        internal void Kill(bool complete)
        {
            if (killed) return;
            if (complete)
            {
                if (!started)
                {
                    started = true;
                    Begin();
                }
                Apply(1f);
            }
            killed = true;
            if (complete) onComplete?.Invoke();
        }
    }

    public abstract class Tweener : Tween
    {
        internal abstract void MakeFrom();
    }

    /// <summary>A tween of one value between a start and an end, read and written through the target.</summary>
    internal sealed class ValueTweener<T> : Tweener
    {
        private readonly Func<T> getter;
        private readonly Action<T> setter;
        private readonly Func<T, T, float, T> lerp;
        private T start;
        private T end;

        internal ValueTweener(object target, Func<T> getter, Action<T> setter, T end, float duration, Func<T, T, float, T> lerp)
        {
            this.target = target;
            this.getter = getter;
            this.setter = setter;
            this.end = end;
            this.duration = duration;
            this.lerp = lerp;
        }

        internal override void Begin() => start = getter();

        internal override void Apply(float progress) => setter(lerp(start, end, progress));

        internal override void MakeFrom()
        {
            started = true;
            start = end;
            end = getter();
            setter(start);
        }
    }

    /// <summary>A tween that adds to its target's value the share of a change made since the last step, so several blend.</summary>
    internal sealed class DeltaTweener : Tweener
    {
        private readonly Action<float> applyShare;
        private float last;

        internal DeltaTweener(object target, float duration, Action<float> applyShare)
        {
            this.target = target;
            this.duration = duration;
            this.applyShare = applyShare;
        }

        internal override void Begin()
        {
        }

        internal override void Apply(float progress)
        {
            applyShare(progress - last);
            last = progress;
        }

        internal override void MakeFrom()
        {
        }
    }

    public static class DOTween
    {
        private static readonly List<Tween> tweens = new List<Tween>();

        static DOTween() => Host.OnFrame += Update;

        internal static T Add<T>(T tween) where T : Tween
        {
            tweens.Add(tween);
            return tween;
        }

        private static void Update()
        {
            foreach (Tween t in tweens.ToArray())
            {
                if (t.killed) continue;
                if (t.target is Object o && !o)
                {
                    t.killed = true;
                    continue;
                }
                if (!t.Step(t.unscaled ? Time.unscaledDeltaTime : Time.deltaTime)) continue;
                t.killed = true;
                t.onComplete?.Invoke();
            }
            tweens.RemoveAll(t => t.killed);
        }

        /// <summary>Kills the tweens on the target; with complete they jump to their end and call OnComplete.</summary>
        internal static int Kill(object target, bool complete)
        {
            int count = 0;
            foreach (Tween t in tweens.ToArray())
            {
                if (t.killed || !ReferenceEquals(t.target, target)) continue;
                t.Kill(complete);
                count++;
            }
            return count;
        }

        /// <summary>Kills every tween, with no callback.</summary>
        public static int KillAll()
        {
            int count = tweens.Count(t => !t.killed);
            foreach (Tween t in tweens) t.killed = true;
            tweens.Clear();
            return count;
        }
    }

    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween
        {
            t.ease = ease;
            return t;
        }

        public static T SetDelay<T>(this T t, float delay) where T : Tween
        {
            t.delay = delay;
            return t;
        }

        /// <summary>With isIndependentUpdate the tween runs on unscaled time (Time.timeScale ignored).</summary>
        public static T SetUpdate<T>(this T t, bool isIndependentUpdate) where T : Tween
        {
            t.unscaled = isIndependentUpdate;
            return t;
        }

        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween
        {
            t.onComplete = action;
            return t;
        }

        /// <summary>Sets the target to the given value at once and tweens back to the value it had.</summary>
        public static T From<T>(this T t) where T : Tweener
        {
            t.MakeFrom();
            return t;
        }
    }

    /// <summary>Ease curves: each family has an "in" curve; "out" mirrors it and "in-out" joins both halves.</summary>
    internal static class Easing
    {
        internal static float Evaluate(Ease ease, float t)
        {
            if (ease == Ease.Unset) ease = Ease.OutQuad;
            int index = (int)ease - (int)Ease.InSine;
            int family = index / 3;
            switch (index % 3)
            {
                case 0:
                    return In(family, t);
                case 1:
                    return 1f - In(family, 1f - t);
                default:
                    return t < 0.5f ? In(family, 2f * t) / 2f : 1f - In(family, 2f - 2f * t) / 2f;
            }
        }

        private static float In(int family, float t)
        {
            switch (family)
            {
                case 0: // Sine
                    return 1f - MathF.Cos(t * MathF.PI / 2f);
                case 1: // Quad
                    return t * t;
                case 2: // Cubic
                    return t * t * t;
                case 3: // Quart
                    return t * t * t * t;
                case 4: // Circ
                    return 1f - MathF.Sqrt(Math.Max(0f, 1f - t * t));
                case 5: // Elastic: a growing oscillation that ends at 1
                    if (t <= 0f || t >= 1f) return t;
                    return -MathF.Pow(2f, 10f * (t - 1f)) * MathF.Sin((t - 1.075f) * 2f * MathF.PI / 0.3f);
                case 6: // Back: dips below 0 before rising
                    const float s = 1.70158f;
                    return t * t * ((s + 1f) * t - s);
                default: // Bounce: the mirror of a ball bouncing to rest
                    return 1f - BounceOut(1f - t);
            }
        }

        private static float BounceOut(float t)
        {
            // Four parabolic arcs of shrinking height.
            const float k = 7.5625f;
            if (t < 1f / 2.75f) return k * t * t;
            if (t < 2f / 2.75f) return k * (t -= 1.5f / 2.75f) * t + 0.75f;
            if (t < 2.5f / 2.75f) return k * (t -= 2.25f / 2.75f) * t + 0.9375f;
            return k * (t -= 2.625f / 2.75f) * t + 0.984375f;
        }
    }
}
