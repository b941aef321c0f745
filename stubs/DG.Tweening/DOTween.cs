// Stand-in for the DOTween tweening library: creates tweens and advances them each engine frame.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    public static class DOTween
    {
        public static Tweener To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration)
        {
            return TweenManager.Add(new ValueTweener<float>(getter, setter, endValue, duration, Lerp.Value), null);
        }

        public static Tweener To(DOGetter<Color> getter, DOSetter<Color> setter, Color endValue, float duration)
        {
            return TweenManager.Add(new ValueTweener<Color>(getter, setter, endValue, duration, Lerp.Value), null);
        }

        public static Sequence Sequence()
        {
            return TweenManager.Add(new Sequence(), null);
        }

        public static int Kill(object targetOrTween, bool complete = false)
        {
            return TweenManager.KillTarget(targetOrTween, complete);
        }

        public static void SetTweensCapacity(int tweenersCapacity, int sequencesCapacity)
        {
            // Tweens are plain objects here, not pooled, so there is no capacity to raise.
        }
    }

    internal static class Lerp
    {
        public static float Value(float a, float b, float t)
        {
            return a + (b - a) * t;
        }

        public static Vector2 Value(Vector2 a, Vector2 b, float t)
        {
            return new Vector2(a.x + (b.x - a.x) * t, a.y + (b.y - a.y) * t);
        }

        public static Vector3 Value(Vector3 a, Vector3 b, float t)
        {
            return new Vector3(a.x + (b.x - a.x) * t, a.y + (b.y - a.y) * t, a.z + (b.z - a.z) * t);
        }

        public static Color Value(Color a, Color b, float t)
        {
            return new Color(a.r + (b.r - a.r) * t, a.g + (b.g - a.g) * t, a.b + (b.b - a.b) * t, a.a + (b.a - a.a) * t);
        }
    }

    internal static class TweenManager
    {
        private static readonly List<Tween> running = new List<Tween>();
        private static TweenRunner runner;

        public static T Add<T>(T tween, object target) where T : Tween
        {
            tween.target = target;
            lock (running)
            {
                running.Add(tween);
            }
            if (runner == null)
            {
                var holder = new GameObject("[DOTween]");
                holder.hideFlags = HideFlags.HideAndDontSave;
                UnityEngine.Object.DontDestroyOnLoad(holder);
                runner = holder.AddComponent<TweenRunner>();
            }
            return tween;
        }

        public static void Remove(Tween tween)
        {
            lock (running)
            {
                running.Remove(tween);
            }
        }

        public static void Clear()
        {
            lock (running)
            {
                foreach (Tween tween in running)
                {
                    tween.active = false;
                }
                running.Clear();
            }
        }

        public static void Kill(Tween tween, bool complete)
        {
            if (tween == null || !tween.active)
            {
                return;
            }
            Remove(tween);
            if (complete)
            {
                tween.Finish(true);
            }
            else
            {
                tween.active = false;
            }
        }

        public static int KillTarget(object targetOrTween, bool complete)
        {
            List<Tween> matches;
            lock (running)
            {
                matches = running.FindAll(t => t == targetOrTween || (t.target != null && t.target == targetOrTween));
            }
            foreach (Tween tween in matches)
            {
                Kill(tween, complete);
            }
            return matches.Count;
        }

        public static void Update(float deltaTime)
        {
            Tween[] frame;
            lock (running)
            {
                frame = running.ToArray();
            }
            foreach (Tween tween in frame)
            {
                if (!tween.active)
                {
                    continue;
                }
                if (tween.target is UnityEngine.Object owner && owner == null)
                {
                    // The object the tween drives was destroyed: the tween stops without completing.
                    Kill(tween, false);
                    continue;
                }
                try
                {
                    // Every tween advances by the scaled frame time it is handed; unlike the
                    // library, this stub has no global timeScale, no unscaled or fixed updates and
                    // no delays.
                    tween.elapsed += deltaTime;
                    if (tween.GotoTime(tween.elapsed))
                    {
                        Remove(tween);
                        tween.Finish(false);
                    }
                }
                catch (Exception e)
                {
                    Debug.LogError("DOTween: a tween failed and was killed: " + e);
                    Kill(tween, false);
                }
            }
        }
    }

    internal sealed class TweenRunner : MonoBehaviour
    {
        private void Update()
        {
            TweenManager.Update(Time.deltaTime);
        }

        // When the engine shuts down, the tweens it was driving end with it.
        private void OnDestroy()
        {
            TweenManager.Clear();
        }
    }
}
