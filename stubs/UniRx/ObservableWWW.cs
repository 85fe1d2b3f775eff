// Stand-in for UniRx's ObservableWWW, WWWErrorException and the WWW/Toggle observable extensions
// (UniRx): a request's WWW is watched each frame and sent on when done, or an error when it failed.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Rx = System.Reactive.Linq.Observable;

namespace UniRx
{
    public class WWWErrorException : Exception
    {
        public WWWErrorException(WWW www) : base(www.error + " (" + www.url + ")")
        {
            WWW = www;
        }

        public WWW WWW { get; }
    }

    public static class ObservableWWW
    {
        // Each subscription sends its own request.
        public static IObservable<WWW> GetWWW(string url, Dictionary<string, string> headers = null)
        {
            return Rx.Defer(() => new WWW(url, null, headers).ToObservable());
        }

        public static IObservable<WWW> PostWWW(string url, byte[] postData, Dictionary<string, string> headers = null)
        {
            return Rx.Defer(() => new WWW(url, postData, headers).ToObservable());
        }

        // Sends the WWW and completes on the first frame it is done, or fails with WWWErrorException.
        public static IObservable<WWW> ToObservable(this WWW www)
        {
            return Rx.Create<WWW>(observer =>
            {
                var handle = new System.Reactive.Disposables.SingleAssignmentDisposable();
                Action check = () =>
                {
                    if (!www.isDone)
                    {
                        return;
                    }
                    handle.Dispose();
                    if (!string.IsNullOrEmpty(www.error))
                    {
                        observer.OnError(new WWWErrorException(www));
                        return;
                    }
                    observer.OnNext(www);
                    observer.OnCompleted();
                };
                handle.Disposable = FrameLoop.EveryFrame(check);
                return handle;
            });
        }
    }

    public static class UnityUIComponentExtensions
    {
        // Sends the current isOn at once, then each change.
        public static IObservable<bool> OnValueChangedAsObservable(this Toggle toggle)
        {
            return Rx.Create<bool>(observer =>
            {
                observer.OnNext(toggle.isOn);
                UnityEngine.Events.UnityAction<bool> listener = observer.OnNext;
                toggle.onValueChanged.AddListener(listener);
                return System.Reactive.Disposables.Disposable.Create(() => toggle.onValueChanged.RemoveListener(listener));
            });
        }
    }
}
