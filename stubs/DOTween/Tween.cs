// Stand-in for DOTween's core types (DG.Tweening): Tween, Tweener, Sequence, the enums and the
// easing curves. Top-level tweens advance once per frame from EngineLoop.OnFrame by Time.deltaTime.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    public delegate void TweenCallback();

    /// <summary>
    /// Only these nine eases exist in this stub, far fewer than in DOTween's Ease.
    /// </summary>
    public enum Ease { Linear, InBack, OutBack, InOutBack, InCirc, OutCirc, InOutCirc, OutQuad, OutExpo }

    public enum LoopType { Restart, Yoyo }

    public enum RotateMode { Fast, FastBeyond360, WorldAxisAdd }

    public abstract class Tween
    {
        internal object target;
        internal float duration, delay, delayElapsed, position;
        internal int loops = 1;
        internal LoopType loopType;
        internal Ease ease = Ease.OutQuad;
        internal float overshoot = 1.70158f;
        internal bool started, completed, killed, playing = true, nested, firing = true;
        internal TweenCallback onStart, onUpdate, onComplete;

        protected Tween() { TweenManager.Add(this); }

        internal float FullDuration => loops < 0 ? float.PositiveInfinity : duration * loops;

        internal bool TargetDestroyed => target is UnityEngine.Object o && o == null;

        // Captures start values the first time the tween plays (after any delay).
        internal virtual void Startup() { }

        // Sets the animated value for an eased fraction of one loop.
        internal abstract void Apply(float fraction);

        internal void Start(bool fire)
        {
            if (started) return;
            started = true;
            Startup();
            if (fire) onStart?.Invoke();
        }

        // Renders the state at total time pos (0..FullDuration), loops and yoyo included.
        internal void Render(float pos)
        {
            int loop = LoopAt(pos);
            float raw = duration > 0 ? Math.Clamp((pos - loop * duration) / duration, 0f, 1f) : 1f;
            RenderLoop(loop, raw);
        }

        int LoopAt(float pos)
        {
            int loop = duration > 0 ? (int)Math.Min(pos / duration, int.MaxValue - 1) : 0;
            return loops >= 0 && loop >= loops ? Math.Max(loops - 1, 0) : loop;
        }

        void RenderLoop(int loop, float raw)
        {
            if (loopType == LoopType.Yoyo && loop % 2 == 1) raw = 1f - raw;
            Apply(Eases.Evaluate(ease, raw, overshoot));
        }

        // Moves a top-level tween to total time `to`, passing every loop end on the way.
        internal void Goto(float to, bool fire)
        {
            firing = fire;
            Start(fire);
            float full = FullDuration;
            if (to > full) to = full;
            if (duration > 0)
            {
                int from = LoopAt(position), last = LoopAt(to);
                if (to >= full) last = loops;
                for (int k = from; k < last; k++)
                {
                    RenderLoop(k, 1f);
                    if (loops < 0 || k + 1 < loops) LoopWrapped(k);
                }
            }
            position = to;
            Render(to);
            if (fire) onUpdate?.Invoke();
            if (to >= full && !completed)
            {
                completed = true;
                if (fire) onComplete?.Invoke();
                KillTween();
            }
        }

        // A sequence rewinds its children when a Restart loop begins again.
        internal virtual void LoopWrapped(int loop) { }

        internal void Update(float dt)
        {
            if (killed || !playing || completed || nested) return;
            if (TargetDestroyed) { KillTween(); return; }
            if (delayElapsed < delay)
            {
                delayElapsed += dt;
                if (delayElapsed < delay) return;
                dt = delayElapsed - delay;
            }
            Goto(position + dt, true);
        }

        internal void KillTween(bool complete = false)
        {
            if (killed || nested) return;
            if (complete) Complete(true);
            killed = true;
            TweenManager.Remove(this);
        }

        public void Complete(bool withCallbacks)
        {
            if (killed || completed || nested || loops < 0) return;
            delayElapsed = delay;
            Goto(FullDuration, withCallbacks);
        }

        public bool IsPlaying() => !killed && playing && !completed;
    }

    // A tween of one value: a start taken at startup and an apply function over the eased fraction.
    public class Tweener : Tween
    {
        readonly Action startup;
        readonly Action<float> apply;

        internal Tweener(object target, float duration, Action startup, Action<float> apply)
        {
            this.target = target;
            this.duration = duration;
            this.startup = startup;
            this.apply = apply;
        }

        internal override void Startup() { if (!TargetDestroyed) startup?.Invoke(); }

        internal override void Apply(float fraction) { if (!TargetDestroyed) apply(fraction); }
    }

    public class Sequence : Tween
    {
        class Entry
        {
            public float start;
            public Tween tween;
            public TweenCallback callback;
            public bool done;
            public float End => start + (tween != null ? tween.FullDuration : 0f);
        }

        readonly List<Entry> entries = new List<Entry>();
        float lastInsert, seqPos;

        internal Sequence() { ease = Ease.Linear; }

        public Sequence Append(Tween t) => Insert(duration, t);

        /// <summary>
        /// Join goes to the start of the last inserted tween, and intervals and callbacks here
        /// don't move that point. In DOTween, Join follows the last tween, callback or interval
        /// added.
        /// </summary>
        public Sequence Join(Tween t) => Insert(lastInsert, t);

        public Sequence Insert(float atPosition, Tween t)
        {
            TweenManager.Remove(t);
            t.nested = true;
            if (t.loops < 0) t.loops = 1;
            lastInsert = atPosition;
            Add(new Entry { start = atPosition + t.delay, tween = t });
            t.delay = 0;
            return this;
        }

        public Sequence AppendCallback(TweenCallback callback) => InsertCallback(duration, callback);

        public Sequence InsertCallback(float atPosition, TweenCallback callback)
        {
            Add(new Entry { start = atPosition, callback = callback });
            return this;
        }

        public Sequence AppendInterval(float interval)
        {
            duration += interval;
            return this;
        }

        public Sequence PrependInterval(float interval)
        {
            foreach (var e in entries) e.start += interval;
            lastInsert += interval;
            duration += interval;
            return this;
        }

        void Add(Entry e)
        {
            int i = entries.Count;
            while (i > 0 && entries[i - 1].start > e.start) i--;
            entries.Insert(i, e);
            duration = Math.Max(duration, e.End);
        }

        internal override void Apply(float fraction) => MoveTo(fraction * duration);

        // Runs the children forward in time order, or backward in reverse order (yoyo).
        void MoveTo(float pos)
        {
            bool forward = pos >= seqPos;
            seqPos = pos;
            for (int n = 0; n < entries.Count; n++)
            {
                var e = entries[forward ? n : entries.Count - 1 - n];
                if (forward && e.start > pos) break;
                if (e.tween == null)
                {
                    if (forward && !e.done) { e.done = true; if (firing) e.callback?.Invoke(); }
                    else if (!forward && pos < e.start) e.done = false;
                    continue;
                }
                if (!forward && !e.tween.started) continue;
                float full = e.tween.FullDuration;
                float local = Math.Clamp(pos - e.start, 0f, full);
                if (forward && e.done) continue;
                e.tween.Start(firing);
                e.tween.Render(local);
                if (firing) e.tween.onUpdate?.Invoke();
                if (forward && local >= full) { e.done = true; if (firing) e.tween.onComplete?.Invoke(); }
                else if (!forward && local < full) e.done = false;
            }
        }

        internal override void LoopWrapped(int loop)
        {
            if (loopType != LoopType.Restart) return;
            for (int n = entries.Count - 1; n >= 0; n--)
            {
                var e = entries[n];
                e.done = false;
                if (e.tween != null && e.tween.started) e.tween.Render(0f);
            }
            seqPos = 0f;
        }
    }

    static class TweenManager
    {
        static readonly List<Tween> active = new List<Tween>();
        static bool hooked;

        internal static void Add(Tween t)
        {
            if (!hooked) { hooked = true; EngineLoop.OnFrame += Step; }
            active.Add(t);
        }

        internal static void Remove(Tween t) => active.Remove(t);

        internal static List<Tween> All => active;

        static void Step()
        {
            float dt = Time.deltaTime;
            foreach (var t in active.ToArray())
            {
                // As DOTween's safe mode: a failing tween is logged and killed, the others go on.
                try { t.Update(dt); }
                catch (Exception e) { Debug.LogException(e); t.KillTween(); }
            }
        }
    }

    static class Eases
    {
        internal static float Evaluate(Ease ease, float t, float s)
        {
            switch (ease)
            {
                case Ease.InBack: return t * t * ((s + 1) * t - s);
                case Ease.OutBack: t -= 1; return t * t * ((s + 1) * t + s) + 1;
                case Ease.InOutBack:
                    s *= 1.525f;
                    t *= 2;
                    if (t < 1) return 0.5f * (t * t * ((s + 1) * t - s));
                    t -= 2;
                    return 0.5f * (t * t * ((s + 1) * t + s) + 2);
                case Ease.InCirc: return -(MathF.Sqrt(1 - t * t) - 1);
                case Ease.OutCirc: t -= 1; return MathF.Sqrt(1 - t * t);
                case Ease.InOutCirc:
                    t *= 2;
                    if (t < 1) return -0.5f * (MathF.Sqrt(1 - t * t) - 1);
                    t -= 2;
                    return 0.5f * (MathF.Sqrt(1 - t * t) + 1);
                case Ease.OutQuad: return -t * (t - 2);
                case Ease.OutExpo: return t >= 1 ? 1 : 1 - MathF.Pow(2, -10 * t);
                default: return t;
            }
        }
    }
}
