// Stand-in for the DOTween tweening library: the ease curves the program uses, computed.
using System;

namespace DG.Tweening
{
    /// <summary>
    /// Only these of the library's ease types exist; the library has more between them, so the same
    /// name can carry a different number there.
    /// </summary>
    public enum Ease
    {
        Unset,
        Linear,
        OutSine,
        InOutSine,
        InQuad,
        OutQuint,
        OutCirc,
        OutExpo,
        InOutExpo,
        InBack,
        OutBack,
        InOutBack,
        OutElastic
    }

    internal static class EaseCurves
    {
        private const float BackOvershoot = 1.70158f;

        // Maps the linear progress t (0..1) to the eased progress, which may leave 0..1 (Back, Elastic).
        public static float Evaluate(Ease ease, float t)
        {
            if (t <= 0f)
            {
                return 0f;
            }
            if (t >= 1f)
            {
                return 1f;
            }
            switch (ease)
            {
                case Ease.Linear:
                    return t;
                case Ease.OutSine:
                    return (float)Math.Sin(t * Math.PI / 2);
                case Ease.InOutSine:
                    return (float)(-(Math.Cos(Math.PI * t) - 1) / 2);
                case Ease.InQuad:
                    return t * t;
                case Ease.OutQuint:
                    return 1f - (float)Math.Pow(1 - t, 5);
                case Ease.OutCirc:
                    return (float)Math.Sqrt(1 - (t - 1) * (t - 1));
                case Ease.OutExpo:
                    return 1f - (float)Math.Pow(2, -10 * t);
                case Ease.InOutExpo:
                    return t < 0.5f
                        ? (float)Math.Pow(2, 20 * t - 10) / 2
                        : (2f - (float)Math.Pow(2, -20 * t + 10)) / 2;
                case Ease.InBack:
                    return (BackOvershoot + 1) * t * t * t - BackOvershoot * t * t;
                case Ease.OutBack:
                {
                    float u = t - 1;
                    return 1 + (BackOvershoot + 1) * u * u * u + BackOvershoot * u * u;
                }
                case Ease.InOutBack:
                {
                    float s = BackOvershoot * 1.525f;
                    if (t < 0.5f)
                    {
                        float a = 2 * t;
                        return a * a * ((s + 1) * a - s) / 2;
                    }
                    float b = 2 * t - 2;
                    return (b * b * ((s + 1) * b + s) + 2) / 2;
                }
                case Ease.OutElastic:
                    return (float)(Math.Pow(2, -10 * t) * Math.Sin((10 * t - 0.75) * (2 * Math.PI / 3)) + 1);
                default:
                    // Unset: the library's default curve, out-quad.
                    return 1f - (1 - t) * (1 - t);
            }
        }
    }
}
