// Stand-in for DOTween's shortcut extensions (DG.Tweening): the DO* tweens on Transform,
// RectTransform, CanvasGroup and the UI Graphic/Outline that the game calls, plus DOKill.
using System;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public static class ShortcutExtensions
    {
        static readonly System.Random rng = new System.Random();

        public static Tweener DOFade(this CanvasGroup target, float endValue, float duration) =>
            Float(target, () => target.alpha, v => target.alpha = v, endValue, duration);

        public static Tweener DOFade(this Graphic target, float endValue, float duration) =>
            Float(target, () => target.color.a, v => target.color = WithAlpha(target.color, v), endValue, duration);

        public static Tweener DOFade(this Outline target, float endValue, float duration) =>
            Float(target, () => target.effectColor.a, v => target.effectColor = WithAlpha(target.effectColor, v), endValue, duration);

        public static Tweener DOColor(this Graphic target, Color endValue, float duration)
        {
            Color start = default;
            return new Tweener(target, duration, () => start = target.color, p => target.color = new Color(
                start.r + (endValue.r - start.r) * p, start.g + (endValue.g - start.g) * p,
                start.b + (endValue.b - start.b) * p, start.a + (endValue.a - start.a) * p));
        }

        public static Tweener DOScale(this Transform target, Vector3 endValue, float duration) =>
            Vector(target, () => target.localScale, v => target.localScale = v, endValue, duration, false);

        public static Tweener DOScale(this Transform target, float endValue, float duration) =>
            DOScale(target, new Vector3(endValue, endValue, endValue), duration);

        public static Tweener DOMove(this Transform target, Vector3 endValue, float duration, bool snapping = false) =>
            Vector(target, () => target.position, v => target.position = v, endValue, duration, snapping);

        public static Tweener DOMoveX(this Transform target, float endValue, float duration) =>
            Float(target, () => target.position.x, v => { var p = target.position; p.x = v; target.position = p; }, endValue, duration);

        public static Tweener DOMoveY(this Transform target, float endValue, float duration) =>
            Float(target, () => target.position.y, v => { var p = target.position; p.y = v; target.position = p; }, endValue, duration);

        public static Tweener DOLocalMove(this Transform target, Vector3 endValue, float duration, bool snapping = false) =>
            Vector(target, () => target.localPosition, v => target.localPosition = v, endValue, duration, snapping);

        public static Tweener DOLocalMoveY(this Transform target, float endValue, float duration, bool snapping = false) =>
            Float(target, () => target.localPosition.y, v => { var p = target.localPosition; p.y = Snap(v, snapping); target.localPosition = p; }, endValue, duration);

        public static Tweener DORotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast) =>
            Rotate(target, () => target.eulerAngles, v => target.eulerAngles = v, endValue, duration, mode);

        public static Tweener DOLocalRotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast) =>
            Rotate(target, () => target.localEulerAngles, v => target.localEulerAngles = v, endValue, duration, mode);

        public static Tweener DOSizeDelta(this RectTransform target, Vector2 endValue, float duration, bool snapping)
        {
            Vector2 start = default;
            return new Tweener(target, duration, () => start = target.sizeDelta, p => target.sizeDelta =
                new Vector2(Snap(start.x + (endValue.x - start.x) * p, snapping), Snap(start.y + (endValue.y - start.y) * p, snapping)));
        }

        public static Tweener DOPunchScale(this Transform target, Vector3 punch, float duration, int vibrato, float elasticity)
        {
            Vector3 start = default;
            return new Tweener(target, duration, () => start = target.localScale,
                p => target.localScale = start + punch * Oscillation.Punch(p, vibrato, elasticity));
        }

        public static Tweener DOShakeRotation(this Transform target, float duration, Vector3 strength, int vibrato,
            float randomness, bool fadeOut) =>
            Shake(target, () => target.localEulerAngles, v => target.localEulerAngles = v, duration, strength, vibrato, randomness, false, fadeOut);

        public static Tweener DOShakePosition(this Transform target, float duration, Vector3 strength, int vibrato,
            float randomness, bool snapping, bool fadeOut) =>
            Shake(target, () => target.localPosition, v => target.localPosition = v, duration, strength, vibrato, randomness, snapping, fadeOut);

        public static int DOKill(this Component target, bool complete = false) => DOTween.Kill(target, complete);

        static Tweener Float(object target, Func<float> get, Action<float> set, float end, float duration)
        {
            float start = 0f;
            return new Tweener(target, duration, () => start = get(), p => set(start + (end - start) * p));
        }

        static Tweener Vector(object target, Func<Vector3> get, Action<Vector3> set, Vector3 end, float duration, bool snapping)
        {
            Vector3 start = default;
            return new Tweener(target, duration, () => start = get(), p => set(Snap(start + (end - start) * p, snapping)));
        }

        // Fast takes the shortest way per axis, FastBeyond360 goes the full difference,
        // WorldAxisAdd adds endValue to the current angles.
        static Tweener Rotate(object target, Func<Vector3> get, Action<Vector3> set, Vector3 end, float duration, RotateMode mode)
        {
            Vector3 start = default, delta = default;
            return new Tweener(target, duration, () =>
            {
                start = get();
                delta = mode == RotateMode.WorldAxisAdd ? end : end - start;
                if (mode == RotateMode.Fast) delta = new Vector3(Shortest(delta.x), Shortest(delta.y), Shortest(delta.z));
            }, p => set(start + delta * p));
        }

        // Random offsets at vibrato points per second, alternating in sign, fading out if asked,
        // ending back at the start value.
        static Tweener Shake(object target, Func<Vector3> get, Action<Vector3> set, float duration, Vector3 strength,
            int vibrato, float randomness, bool snapping, bool fadeOut)
        {
            Vector3 start = default;
            Vector3[] points = null;
            return new Tweener(target, duration, () =>
            {
                start = get();
                int n = Math.Max(2, (int)(vibrato * duration));
                points = new Vector3[n + 1];
                for (int i = 1; i < n; i++)
                {
                    float k = (fadeOut ? 1f - (float)i / n : 1f) * (i % 2 == 0 ? 1f : -1f);
                    points[i] = new Vector3(strength.x * Jitter(randomness), strength.y * Jitter(randomness), strength.z * Jitter(randomness)) * k;
                }
            }, p =>
            {
                float f = Math.Clamp(p, 0f, 1f) * (points.Length - 1);
                int i = Math.Min((int)f, points.Length - 2);
                set(Snap(start + points[i] + (points[i + 1] - points[i]) * (f - i), snapping));
            });
        }

        /// <summary>
        /// Here randomness only shrinks each axis's offset by up to randomness/180 of the strength,
        /// while DOTween's randomness changes the shake's direction.
        /// </summary>
        static float Jitter(float randomness) => 1f - (float)rng.NextDouble() * Math.Clamp(randomness / 180f, 0f, 1f);

        static float Shortest(float d)
        {
            d %= 360f;
            return d > 180f ? d - 360f : d < -180f ? d + 360f : d;
        }

        static Color WithAlpha(Color c, float a) => new Color(c.r, c.g, c.b, a);

        static float Snap(float v, bool snapping) => snapping ? MathF.Round(v) : v;

        static Vector3 Snap(Vector3 v, bool snapping) => snapping ? new Vector3(MathF.Round(v.x), MathF.Round(v.y), MathF.Round(v.z)) : v;
    }
}
