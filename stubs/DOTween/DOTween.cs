// Stand-in for DOTween's static entry point, getter/setter delegates and settings/control extensions
// (DG.Tweening): DOTween.Sequence/To/Punch/Kill/IsTweening, SetEase/SetLoops/SetTarget/SetDelay, OnStart/OnUpdate/OnComplete, Play.
using System;
using DG.Tweening.Core;
using UnityEngine;

namespace DG.Tweening.Core
{
    public delegate T DOGetter<out T>();
    public delegate void DOSetter<in T>(T pNewValue);
}

namespace DG.Tweening
{
    public static class DOTween
    {
        public static Sequence Sequence() => new Sequence();

        public static Tweener To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration)
        {
            float start = 0f;
            return new Tweener(null, duration, () => start = getter(), p => setter(start + (endValue - start) * p));
        }

        public static Tweener To(DOGetter<int> getter, DOSetter<int> setter, int endValue, float duration)
        {
            int start = 0;
            return new Tweener(null, duration, () => start = getter(),
                p => setter((int)Math.Round(start + (endValue - start) * p)));
        }

        // A virtual tween: calls setter with a float going from startValue to endValue.
        public static Tweener To(DOSetter<float> setter, float startValue, float endValue, float duration)
        {
            return new Tweener(null, duration, null, p => setter(startValue + (endValue - startValue) * p));
        }

        public static Tweener Punch(DOGetter<Vector3> getter, DOSetter<Vector3> setter, Vector3 direction, float duration,
            int vibrato, float elasticity)
        {
            Vector3 start = Vector3.zero;
            return new Tweener(null, duration, () => start = getter(),
                p => setter(start + direction * Oscillation.Punch(p, vibrato, elasticity)));
        }

        /// <summary>
        /// Matches by target reference only; DOTween's Kill also matches tweens by id.
        /// </summary>
        public static int Kill(object targetOrId, bool complete = false)
        {
            int n = 0;
            foreach (var t in TweenManager.All.ToArray())
            {
                if (!ReferenceEquals(t.target, targetOrId) || t.killed) continue;
                t.KillTween(complete);
                n++;
            }
            return n;
        }

        /// <summary>
        /// Counts only playing tweens, matched by target; DOTween's IsTweening by default also
        /// counts paused ones.
        /// </summary>
        public static bool IsTweening(object targetOrId)
        {
            foreach (var t in TweenManager.All)
                if (ReferenceEquals(t.target, targetOrId) && t.IsPlaying()) return true;
            return false;
        }
    }

    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween { t.ease = ease; return t; }

        public static T SetEase<T>(this T t, Ease ease, float overshoot) where T : Tween
        {
            t.ease = ease;
            t.overshoot = overshoot;
            return t;
        }

        public static T SetLoops<T>(this T t, int loops) where T : Tween => SetLoops(t, loops, LoopType.Restart);

        public static T SetLoops<T>(this T t, int loops, LoopType loopType) where T : Tween
        {
            if (t.started) return t;
            t.loops = loops < 0 ? -1 : Math.Max(loops, 1);
            t.loopType = loopType;
            return t;
        }

        public static T SetTarget<T>(this T t, object target) where T : Tween { t.target = target; return t; }

        public static T SetDelay<T>(this T t, float delay) where T : Tween
        {
            if (!t.started) t.delay = delay;
            return t;
        }

        public static T OnStart<T>(this T t, TweenCallback action) where T : Tween { t.onStart = action; return t; }
        public static T OnUpdate<T>(this T t, TweenCallback action) where T : Tween { t.onUpdate = action; return t; }
        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween { t.onComplete = action; return t; }
    }

    public static class TweenExtensions
    {
        public static T Play<T>(this T t) where T : Tween
        {
            if (!t.killed) t.playing = true;
            return t;
        }

        // As DOTween's, killing a tween that was never made (null) does nothing.
        public static void Kill(this Tween t, bool complete = false) => t?.KillTween(complete);
    }

    // Shapes for punch and shake: offsets that start and end at zero.
    static class Oscillation
    {
        internal static float Punch(float t, int vibrato, float elasticity)
        {
            float v = (1f - t) * MathF.Sin(MathF.PI * t * (2 * vibrato + 1));
            return v < 0 ? v * elasticity : v;
        }
    }
}
