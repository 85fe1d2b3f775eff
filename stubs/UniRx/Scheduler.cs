// Stand-in for UniRx's main-thread schedulers (UniRx.Scheduler, IScheduler, FrameCountType):
// time-based work and per-frame callbacks run from UnityEngine.EngineLoop.OnFrame, on the one game thread.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace UniRx
{
    public interface IScheduler : System.Reactive.Concurrency.IScheduler
    {
    }

    public enum FrameCountType
    {
        Update,
    }

    public static class Scheduler
    {
        public static readonly IScheduler MainThread = new MainThreadScheduler(false);
        public static readonly IScheduler MainThreadIgnoreTimeScale = new MainThreadScheduler(true);
    }

    // Runs the per-frame callbacks and both schedulers' due work once per engine frame.
    internal static class FrameLoop
    {
        static readonly List<Action> callbacks = new List<Action>();
        static readonly List<MainThreadScheduler> schedulers = new List<MainThreadScheduler>();
        static int lastFrame = -1;

        static FrameLoop()
        {
            EngineLoop.OnFrame += Tick;
        }

        internal static void Register(MainThreadScheduler scheduler)
        {
            schedulers.Add(scheduler);
        }

        // An engine reset (frame count going back) drops the work left over from before it.
        internal static void CheckReset()
        {
            int frame = Time.frameCount;
            if (frame < lastFrame)
            {
                callbacks.Clear();
                foreach (var s in schedulers)
                {
                    s.Clear();
                }
            }
            lastFrame = frame;
        }

        // Calls the callback on every frame until the returned handle is disposed.
        internal static IDisposable EveryFrame(Action callback)
        {
            CheckReset();
            callbacks.Add(callback);
            return System.Reactive.Disposables.Disposable.Create(() => callbacks.Remove(callback));
        }

        static void Tick()
        {
            CheckReset();
            foreach (var s in schedulers)
            {
                s.Advance();
            }
            foreach (var callback in callbacks.ToArray())
            {
                if (!callbacks.Contains(callback))
                {
                    continue;
                }
                Run(callback);
            }
        }

        internal static void Run(Action action)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }
    }

    // A scheduler whose clock is the sum of the engine's frame deltas (scaled or unscaled).
    internal sealed class MainThreadScheduler : IScheduler
    {
        sealed class Item
        {
            public double Due;
            public long Seq;
            public Action Run;
            public bool Cancelled;
        }

        static readonly DateTimeOffset Epoch = new DateTimeOffset(2000, 1, 1, 0, 0, 0, TimeSpan.Zero);
        readonly bool ignoreTimeScale;
        readonly List<Item> queue = new List<Item>();
        double clock;
        long nextSeq;

        public MainThreadScheduler(bool ignoreTimeScale)
        {
            this.ignoreTimeScale = ignoreTimeScale;
            FrameLoop.Register(this);
        }

        public DateTimeOffset Now => Epoch.AddSeconds(clock);

        public IDisposable Schedule<TState>(TState state, Func<System.Reactive.Concurrency.IScheduler, TState, IDisposable> action)
        {
            return Schedule(state, TimeSpan.Zero, action);
        }

        public IDisposable Schedule<TState>(TState state, DateTimeOffset dueTime, Func<System.Reactive.Concurrency.IScheduler, TState, IDisposable> action)
        {
            return Schedule(state, dueTime - Now, action);
        }

        public IDisposable Schedule<TState>(TState state, TimeSpan dueTime, Func<System.Reactive.Concurrency.IScheduler, TState, IDisposable> action)
        {
            FrameLoop.CheckReset();
            var inner = new System.Reactive.Disposables.SingleAssignmentDisposable();
            var item = new Item { Due = clock + Math.Max(0, dueTime.TotalSeconds), Seq = nextSeq++ };
            item.Run = () => inner.Disposable = action(this, state);
            queue.Add(item);
            return System.Reactive.Disposables.Disposable.Create(() =>
            {
                item.Cancelled = true;
                queue.Remove(item);
                inner.Dispose();
            });
        }

        internal void Clear()
        {
            queue.Clear();
        }

        // Advances the clock by this frame's delta and runs the work that is due, earliest first.
        // Work queued while running waits for the next frame.
        internal void Advance()
        {
            clock += ignoreTimeScale ? Time.unscaledDeltaTime : Time.deltaTime;
            long limit = nextSeq;
            while (true)
            {
                Item next = null;
                foreach (var item in queue)
                {
                    if (item.Due <= clock && item.Seq < limit && (next == null || item.Due < next.Due))
                    {
                        next = item;
                    }
                }
                if (next == null)
                {
                    return;
                }
                queue.Remove(next);
                if (!next.Cancelled)
                {
                    FrameLoop.Run(next.Run);
                }
            }
        }
    }
}
