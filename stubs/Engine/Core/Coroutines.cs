// Stand-in for the Unity engine's coroutines (UnityEngine): Coroutine, the yield instructions and
// AsyncOperation, and the scheduler that resumes coroutines in frame time.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour owner;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal object waitingOn;
        internal float resumeTime;
        internal int lastFrame = -1;
        internal bool done;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine) { this.owner = owner; stack.Push(routine); }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public virtual void Reset() { }
    }

    public sealed class WaitWhile : CustomYieldInstruction
    {
        readonly Func<bool> predicate;
        public WaitWhile(Func<bool> predicate) { this.predicate = predicate; }
        public override bool keepWaiting => predicate();
    }

    /// <summary>
    /// Only isDone is kept in this stub; Unity's AsyncOperation also reports progress, has
    /// allowSceneActivation and raises a completed event.
    /// </summary>
    public class AsyncOperation : YieldInstruction
    {
        bool done;
        public bool isDone => done;

        internal void Complete() => done = true;
    }

    internal static class Coroutines
    {
        static readonly List<Coroutine> running = new List<Coroutine>();

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            var co = new Coroutine(owner, routine);
            if (!owner.gameObject.activeInHierarchy || !owner.gameObject.IsLive)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                co.done = true;
                return co;
            }
            running.Add(co);
            Advance(co);
            return co;
        }

        internal static void Stop(Coroutine co)
        {
            if (co == null) return;
            co.done = true;
            running.Remove(co);
        }

        internal static void StopAll(MonoBehaviour owner)
        {
            foreach (Coroutine co in running.ToArray())
                if (co.owner == (object)owner) Stop(co);
        }

        // Runs the coroutine until its next wait.
        static void Advance(Coroutine co)
        {
            co.lastFrame = Time.frameCount;
            co.waitingOn = null;
            while (!co.done)
            {
                IEnumerator top = co.stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception e)
                {
                    Debug.LogException(e, co.owner);
                    Stop(co);
                    return;
                }
                if (co.done) return;
                if (!moved)
                {
                    co.stack.Pop();
                    if (co.stack.Count > 0) continue;
                    Stop(co);
                    foreach (Coroutine waiting in running.ToArray())
                        if (waiting.waitingOn == co) Advance(waiting);
                    return;
                }
                object y = top.Current;
                if (y is IEnumerator nested) { co.stack.Push(nested); continue; }
                if (y is WaitForSeconds w) co.resumeTime = Time.time + w.seconds;
                co.waitingOn = y;
                return;
            }
        }

        static bool Ready(Coroutine co)
        {
            switch (co.waitingOn)
            {
                case WaitForSeconds _: return Time.time + 1e-5f >= co.resumeTime;
                case WaitForEndOfFrame _: return false;
                case Coroutine inner: return inner.done;
                case AsyncOperation op: return op.isDone;
                default: return co.lastFrame < Time.frameCount;
            }
        }

        internal static void RunFrame(bool endOfFrame)
        {
            foreach (Coroutine co in running.ToArray())
            {
                if (co.done) continue;
                if (co.owner == null) { Stop(co); continue; }
                if (endOfFrame ? co.waitingOn is WaitForEndOfFrame : Ready(co)) Advance(co);
            }
        }

        internal static void Reset() => running.Clear();
    }
}
