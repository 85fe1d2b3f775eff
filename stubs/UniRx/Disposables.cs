// Stand-in for UniRx's Disposable factory and its AddTo extension (UniRx): AddTo ties a
// subscription to a component's GameObject and disposes it when that object is destroyed.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace UniRx
{
    public static class Disposable
    {
        public static IDisposable Create(Action dispose) => System.Reactive.Disposables.Disposable.Create(dispose);
    }

    public static class DisposableExtensions
    {
        public static T AddTo<T>(this T disposable, Component component) where T : IDisposable
        {
            var trigger = component.GetComponent<ObservableDestroyTrigger>() ?? component.gameObject.AddComponent<ObservableDestroyTrigger>();
            trigger.disposables.Add(disposable);
            return disposable;
        }
    }

    public class ObservableDestroyTrigger : MonoBehaviour
    {
        internal readonly List<IDisposable> disposables = new List<IDisposable>();

        void OnDestroy()
        {
            foreach (var d in disposables) d.Dispose();
            disposables.Clear();
        }
    }
}
