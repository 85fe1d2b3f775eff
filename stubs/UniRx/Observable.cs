// Stand-in for UniRx's Observable factories and operators (UniRx.Observable), Unit, ISubject<T> and Subject<T>:
// the operators hand the work to System.Reactive; time- and frame-based ones run on Scheduler.MainThread.
using System;
using System.Collections.Generic;
using Rx = System.Reactive.Linq.Observable;

namespace UniRx
{
    /// <summary>
    /// Unit declares no == or != operators, unlike UniRx's Unit. Comparing two Units with == does
    /// not compile against this stub.
    /// </summary>
    [Serializable]
    public struct Unit : IEquatable<Unit>
    {
        public static readonly Unit Default = new Unit();

        public bool Equals(Unit other) => true;
        public override bool Equals(object obj) => obj is Unit;
        public override int GetHashCode() => 0;
        public override string ToString() => "()";
    }

    public interface ISubject<T> : System.Reactive.Subjects.ISubject<T>
    {
    }

    public sealed class Subject<T> : ISubject<T>, IDisposable
    {
        readonly System.Reactive.Subjects.Subject<T> inner = new System.Reactive.Subjects.Subject<T>();

        public void OnNext(T value) => inner.OnNext(value);
        public void OnError(Exception error) => inner.OnError(error);
        public void OnCompleted() => inner.OnCompleted();
        public IDisposable Subscribe(IObserver<T> observer) => inner.Subscribe(observer);
        public void Dispose() => inner.Dispose();
    }

    public static partial class Observable
    {
        // Factories.

        public static IObservable<long> Timer(TimeSpan dueTime)
        {
            return Rx.Timer(dueTime, Scheduler.MainThread);
        }

        public static IObservable<long> Timer(TimeSpan dueTime, IScheduler scheduler)
        {
            return Rx.Timer(dueTime, scheduler);
        }

        public static IObservable<long> Timer(TimeSpan dueTime, TimeSpan period)
        {
            return Rx.Timer(dueTime, period, Scheduler.MainThread);
        }

        public static IObservable<long> Interval(TimeSpan period)
        {
            return Rx.Interval(period, Scheduler.MainThread);
        }

        public static IObservable<Unit> ReturnUnit()
        {
            return Rx.Return(Unit.Default, System.Reactive.Concurrency.ImmediateScheduler.Instance);
        }

        // Emits 0, 1, 2... once per frame, starting with the next frame run.
        public static IObservable<long> EveryUpdate()
        {
            return Rx.Create<long>(observer =>
            {
                long count = 0;
                return FrameLoop.EveryFrame(() => observer.OnNext(count++));
            });
        }

        // Emits 0 and completes on the first frame at least dueTimeFrameCount frames after subscription.
        public static IObservable<long> TimerFrame(int dueTimeFrameCount, FrameCountType frameCountType = FrameCountType.Update)
        {
            // frameCountType is ignored, and frames are always counted by the frame loop. UniRx
            // counts FixedUpdate or end-of-frame ticks when asked.
            return Rx.Create<long>(observer =>
            {
                int due = UnityEngine.Time.frameCount + dueTimeFrameCount;
                var handle = new System.Reactive.Disposables.SingleAssignmentDisposable();
                handle.Disposable = FrameLoop.EveryFrame(() =>
                {
                    if (UnityEngine.Time.frameCount < due)
                    {
                        return;
                    }
                    handle.Dispose();
                    observer.OnNext(0L);
                    observer.OnCompleted();
                });
                return handle;
            });
        }

        public static IObservable<bool> EveryApplicationFocus()
        {
            return MainThreadDispatcher.OnApplicationFocusAsObservable();
        }

        // Operators.

        public static IObservable<T> Where<T>(this IObservable<T> source, Func<T, bool> predicate)
        {
            return Rx.Where(source, predicate);
        }

        public static IObservable<TResult> Select<T, TResult>(this IObservable<T> source, Func<T, TResult> selector)
        {
            return Rx.Select(source, selector);
        }

        public static IObservable<TResult> SelectMany<T, TResult>(this IObservable<T> source, Func<T, IObservable<TResult>> selector)
        {
            return Rx.SelectMany(source, selector);
        }

        public static IObservable<T> First<T>(this IObservable<T> source)
        {
            return Rx.FirstAsync(source);
        }

        public static IObservable<T> Skip<T>(this IObservable<T> source, int count)
        {
            return Rx.Skip(source, count);
        }

        public static IObservable<T> Repeat<T>(this IObservable<T> source)
        {
            return Rx.Repeat(source);
        }

        public static IObservable<T> Merge<T>(this IObservable<T> first, params IObservable<T>[] others)
        {
            var all = new List<IObservable<T>> { first };
            all.AddRange(others);
            return Rx.Merge(all);
        }

        public static IObservable<TResult> CombineLatest<TLeft, TRight, TResult>(this IObservable<TLeft> left, IObservable<TRight> right, Func<TLeft, TRight, TResult> selector)
        {
            return Rx.CombineLatest(left, right, selector);
        }

        public static IObservable<T> AsObservable<T>(this IObservable<T> source)
        {
            return Rx.AsObservable(source);
        }

        public static IObservable<Unit> AsUnitObservable<T>(this IObservable<T> source)
        {
            return Rx.Select(source, _ => Unit.Default);
        }

        public static IObservable<T> Delay<T>(this IObservable<T> source, TimeSpan dueTime)
        {
            return Rx.Delay(source, dueTime, Scheduler.MainThread);
        }

        public static IObservable<T> Timeout<T>(this IObservable<T> source, TimeSpan dueTime)
        {
            return Rx.Timeout(source, dueTime, Scheduler.MainThread);
        }

        public static IObservable<IList<T>> Buffer<T>(this IObservable<T> source, TimeSpan timeSpan)
        {
            return Rx.Buffer(source, timeSpan, Scheduler.MainThread);
        }

        public static IObservable<IList<T>> Buffer<T>(this IObservable<T> source, TimeSpan timeSpan, int count)
        {
            return Rx.Buffer(source, timeSpan, count, Scheduler.MainThread);
        }

        public static IObservable<T> ToObservable<T>(this IEnumerable<T> source)
        {
            return Rx.ToObservable(source);
        }

        // On each error of type TException calls onError, then subscribes to the source again after
        // delay, up to retryCount times; the error after the last retry goes on downstream.
        public static IObservable<T> OnErrorRetry<T, TException>(this IObservable<T> source, Action<TException> onError, int retryCount, TimeSpan delay)
            where TException : Exception
        {
            return Rx.Defer(() =>
            {
                int retries = 0;
                IObservable<T> attempt = null;
                attempt = Rx.Catch<T, TException>(source, error =>
                {
                    onError(error);
                    if (retries++ >= retryCount)
                    {
                        return Rx.Throw<T>(error);
                    }
                    return delay <= TimeSpan.Zero ? attempt : Rx.DelaySubscription(attempt, delay, Scheduler.MainThread);
                });
                return attempt;
            });
        }
    }
}
