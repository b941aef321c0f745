// Stand-in for the DOTween tweening library: the shortcut tweens on engine objects that the program uses.
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public static class ShortcutExtensions
    {
        /// <summary>
        /// The library's DOMove also takes an optional snapping flag that rounds to whole values;
        /// this stub has none, so values are never rounded.
        /// </summary>
        public static Tweener DOMove(this Transform target, Vector3 endValue, float duration)
        {
            return TweenManager.Add(new ValueTweener<Vector3>(() => target.position, x => target.position = x, endValue, duration, Lerp.Value), target);
        }

        public static Tweener DOScale(this Transform target, Vector3 endValue, float duration)
        {
            return TweenManager.Add(new ValueTweener<Vector3>(() => target.localScale, x => target.localScale = x, endValue, duration, Lerp.Value), target);
        }

        public static Tweener DOScale(this Transform target, float endValue, float duration)
        {
            return target.DOScale(new Vector3(endValue, endValue, endValue), duration);
        }

        public static Tweener DOAnchorPos(this RectTransform target, Vector2 endValue, float duration)
        {
            return TweenManager.Add(new ValueTweener<Vector2>(() => target.anchoredPosition, x => target.anchoredPosition = x, endValue, duration, Lerp.Value), target);
        }

        public static Tweener DOSizeDelta(this RectTransform target, Vector2 endValue, float duration)
        {
            return TweenManager.Add(new ValueTweener<Vector2>(() => target.sizeDelta, x => target.sizeDelta = x, endValue, duration, Lerp.Value), target);
        }

        public static Tweener DOColor(this Graphic target, Color endValue, float duration)
        {
            return TweenManager.Add(new ValueTweener<Color>(() => target.color, x => target.color = x, endValue, duration, Lerp.Value), target);
        }

        public static Tweener DOFade(this Graphic target, float endValue, float duration)
        {
            // Only the alpha moves; the colour's other channels are left as they are at each step.
            return TweenManager.Add(new ValueTweener<float>(() => target.color.a, x =>
            {
                Color c = target.color;
                c.a = x;
                target.color = c;
            }, endValue, duration, Lerp.Value), target);
        }
    }
}
