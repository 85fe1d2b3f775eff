// Stand-in for UniRx's MainThreadDispatcher (UniRx): a hidden, scene-independent MonoBehaviour
// that runs coroutines for code that is not a MonoBehaviour and relays application focus.
using System.Collections;
using UnityEngine;

namespace UniRx
{
    public sealed class MainThreadDispatcher : MonoBehaviour
    {
        static MainThreadDispatcher instance;
        static readonly Subject<bool> focus = new Subject<bool>();

        static MainThreadDispatcher Instance
        {
            get
            {
                if (instance == null)
                {
                    var go = new GameObject("MainThreadDispatcher");
                    DontDestroyOnLoad(go);
                    instance = go.AddComponent<MainThreadDispatcher>();
                }
                return instance;
            }
        }

        public static new Coroutine StartCoroutine(IEnumerator routine)
        {
            return ((MonoBehaviour)Instance).StartCoroutine(routine);
        }

        internal static System.IObservable<bool> OnApplicationFocusAsObservable()
        {
            var _ = Instance;
            return focus;
        }

        void OnApplicationFocus(bool hasFocus)
        {
            focus.OnNext(hasFocus);
        }
    }
}
