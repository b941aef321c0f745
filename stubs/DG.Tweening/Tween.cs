// Stand-in for the DOTween tweening library: tweens, tweeners, sequences and their settings.
using System;
using System.Collections.Generic;

namespace DG.Tweening
{
    public delegate T DOGetter<out T>();
    public delegate void DOSetter<in T>(T value);
    public delegate void TweenCallback();

    public abstract class Tween
    {
        internal object target;
        internal float duration;
        internal float elapsed;
        internal Ease ease;
        internal TweenCallback onComplete;
        internal bool active = true;
        internal bool inSequence;

        // Sets the state for the local time and reports whether the tween has reached its end.
        internal abstract bool GotoTime(float time);

        // Reaches the end (when asked), stops, and runs OnComplete once.
        internal void Finish(bool runToEnd)
        {
            if (!active)
            {
                return;
            }
            if (runToEnd)
            {
                GotoTime(duration);
            }
            active = false;
            onComplete?.Invoke();
        }
    }

    public abstract class Tweener : Tween
    {
    }

    internal sealed class ValueTweener<T> : Tweener
    {
        private readonly DOGetter<T> getter;
        private readonly DOSetter<T> setter;
        private readonly T endValue;
        private readonly Func<T, T, float, T> lerp;
        private T startValue;
        private bool started;

        public ValueTweener(DOGetter<T> getter, DOSetter<T> setter, T endValue, float duration, Func<T, T, float, T> lerp)
        {
            this.getter = getter;
            this.setter = setter;
            this.endValue = endValue;
            this.duration = duration;
            this.lerp = lerp;
        }

        internal override bool GotoTime(float time)
        {
            if (!started)
            {
                // The start value is read when the tween first runs, as the library does.
                startValue = getter();
                started = true;
            }
            float progress = duration > 0f ? Math.Min(time / duration, 1f) : 1f;
            setter(lerp(startValue, endValue, EaseCurves.Evaluate(ease, progress)));
            return progress >= 1f;
        }
    }

    public sealed class Sequence : Tween
    {
        private readonly List<Tween> children = new List<Tween>();
        private readonly List<float> startTimes = new List<float>();

        internal Sequence()
        {
        }

        public Sequence Append(Tween tween)
        {
            TweenManager.Remove(tween);
            tween.inSequence = true;
            children.Add(tween);
            startTimes.Add(duration);
            duration += tween.duration;
            return this;
        }

        /// <summary>
        /// A sequence's own ease is stored but not applied here, unlike the library, which eases
        /// the whole sequence's timeline; each child still uses its own ease.
        /// </summary>
        internal override bool GotoTime(float time)
        {
            for (int i = 0; i < children.Count; i++)
            {
                Tween child = children[i];
                if (!child.active || time < startTimes[i])
                {
                    continue;
                }
                if (child.GotoTime(time - startTimes[i]))
                {
                    child.Finish(false);
                }
            }
            return time >= duration;
        }
    }

    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween
        {
            t.ease = ease;
            return t;
        }

        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween
        {
            t.onComplete = action;
            return t;
        }
    }

    public static class TweenExtensions
    {
        public static T Play<T>(this T t) where T : Tween
        {
            // Tweens play as soon as they are made; nothing pauses them.
            return t;
        }

        public static bool IsPlaying(this Tween t)
        {
            return t.active;
        }

        public static void Kill(this Tween t, bool complete = false)
        {
            TweenManager.Kill(t, complete);
        }
    }
}
