// Stand-in for Unity's UnityEngine.Events (UnityAction, UnityEvent, UnityEvent<T0>): runtime listeners
// added, removed and invoked in order. No persistent (inspector-wired) listeners exist here.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    // Common base, so the engine can recognise event fields (Instantiate gives clones fresh ones).
    [Serializable]
    public abstract class UnityEventBase
    {
        private readonly List<Delegate> _listeners = new List<Delegate>();

        protected void AddDelegate(Delegate call)
        {
            if (call != null)
                _listeners.Add(call);
        }

        protected void RemoveDelegate(Delegate call)
        {
            int i = _listeners.IndexOf(call);
            if (i >= 0)
                _listeners.RemoveAt(i);
        }

        // A copy, so listeners may add or remove listeners while the event runs.
        protected Delegate[] Snapshot() => _listeners.ToArray();

        public void RemoveAllListeners() => _listeners.Clear();
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => AddDelegate(call);
        public void RemoveListener(UnityAction call) => RemoveDelegate(call);

        public void Invoke()
        {
            foreach (var d in Snapshot())
                ((UnityAction)d)();
        }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => AddDelegate(call);
        public void RemoveListener(UnityAction<T0> call) => RemoveDelegate(call);

        public void Invoke(T0 arg0)
        {
            foreach (var d in Snapshot())
                ((UnityAction<T0>)d)(arg0);
        }
    }
}
