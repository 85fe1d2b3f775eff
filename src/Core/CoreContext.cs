/*
 * Serves as the scene's root service locator. Start builds the Core, initializes it, raises
 * OnInited and then starts it. Context components are found on this GameObject or its children and
 * are initialized on first access. Profile refreshes are serialized: callers queue callbacks, one
 * profile request runs at a time, and each result is stored in UsersModel before the oldest
 * callback receives it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts;
using Assets.Scripts.WebApi.Models;
using Controller;
using Model;
using UniRx;
using UnityEngine;
using UnityEngine.EventSystems;
using Utils;

namespace Core
{
    public class CoreContext : MonoBehaviour, ICoreContext
    {
        /// <summary>
        /// Caches each context by the interface type it was requested as, so lookup and Init happen
        /// at most once per type.
        /// </summary>
        private readonly Dictionary<Type, IContextComponent> contexts = new Dictionary<Type, IContextComponent>();
        private SkUserService skUserService;
        /// <summary>
        /// The head entry is the callback whose profile request is in flight, and at most two
        /// entries are held.
        /// </summary>
        private readonly ReactiveCollection<Action<SkUserProfile>> profileUpdateQueue = new ReactiveCollection<Action<SkUserProfile>>();

        /// <summary>
        /// Contexts resolve lazily, so an access before Start has run passes a null Core to Init.
        /// </summary>
        public IUnityInputContext InputContext { get { return GetContext<IUnityInputContext>(); } }
        public IMultiplayerContext MultiplayerContext { get { return GetContext<IMultiplayerContext>(); } }
        public IShopContext ShopContext { get { return GetContext<IShopContext>(); } }
        public IWindowContext WindowContext { get { return GetContext<IWindowContext>(); } }

        public Core Core { get; private set; }
        public bool IsInited { get; private set; }
        public event Action OnInited;

        private T GetContext<T>() where T : class, IContextComponent
        {
            if (!contexts.ContainsKey(typeof(T)))
            {
                var context = GetComponent<T>() ?? GetComponentInChildren<T>();
                context.Init(Core);
                contexts.Add(typeof(T), context);
            }
            return (T)contexts[typeof(T)];
        }

        /// <summary>
        /// OnInited handlers run after Core.OnInit but before Core.OnStart, and before the profile
        /// queue subscriptions exist.
        /// </summary>
        private void Start()
        {
            skUserService = SKLoaderInstaller.DiContainer.Resolve<SkUserService>();
            Debug.Log("CoreContext awake");
            Core = new Core(this);
            Core.OnInit();
            IsInited = true;
            if (OnInited != null)
            {
                OnInited();
            }

            profileUpdateQueue.ObserveAdd().Subscribe(_ =>
            {
                Log.D("add callback. count now is {0}", profileUpdateQueue.Count);
                // Only the add that makes the queue non-empty starts a request, and later adds
                // wait for removals. Example: adding A starts a fetch, adding B waits, and a third
                // add is refused while both are held.
                if (profileUpdateQueue.Count == 1)
                {
                    UpdateUserProfile();
                }
            });

            // After the head callback is removed, the next request starts 100 ms later, and
            // UpdateUserProfile returns at once if nothing remains.
            profileUpdateQueue.ObserveRemove().Delay(TimeSpan.FromMilliseconds(100)).Subscribe(_ =>
            {
                Log.D("remove callback. count now is {0}", profileUpdateQueue.Count);
                UpdateUserProfile();
            });

            // Scales the drag threshold with screen density, so 320 dpi gives 20 px. Screen.dpi is
            // 0 when unknown, which gives 0.
            EventSystem.current.pixelDragThreshold = (int)(Screen.dpi / 16f);
            Debug.Log("CoreContext start");
            Core.OnStart();
        }

        private void UpdateUserProfile()
        {
            if (!profileUpdateQueue.Any())
            {
                return;
            }
            // The fetched profile is stored even when no callback is left. A null callback is
            // skipped but still dequeued so the chain advances.
            skUserService.GetProfile((u) =>
            {
                Core.GetModel<UsersModel>().InsertOrUpdateUser(u);
                if (profileUpdateQueue.Count <= 0)
                {
                    return;
                }
                if (profileUpdateQueue[0] != null)
                {
                    profileUpdateQueue[0](u);
                }
                profileUpdateQueue.RemoveAt(0);
            });
        }

        private void OnDestroy()
        {
            Debug.Log("CoreContext on destroty");
            if (Core != null)
            {
                Core.OnDestroy();
            }
        }

        /// <summary>
        /// Searches active objects in the whole scene first, then falls back to this hierarchy
        /// including inactive objects.
        /// </summary>
        public T FindObjectOfType<T>() where T : UnityEngine.Object
        {
            var result = UnityEngine.Object.FindObjectOfType<T>();
            if (result == null)
            {
                result = transform.GetComponentInChildren<T>(true);
            }
            return result;
        }

        public T[] FindObjectsOfType<T>() where T : UnityEngine.Object
        {
            // Unlike the single lookup, this searches only this object's hierarchy, inactive
            // objects included.
            return transform.GetComponentsInChildren<T>(true);
        }

        Coroutine ICoreContext.StartCoroutine(IEnumerator routine)
        {
            return base.StartCoroutine(routine);
        }

        void ICoreContext.StopCoroutine(Coroutine coroutine)
        {
            base.StopCoroutine(coroutine);
        }

        // It doesn't works if callback count in queue is greater than 2
        public void UpdateUserProfile(Action<SkUserProfile> callback = null)
        {
            // When two callbacks are already held, the new one is dropped and never invoked.
            if (profileUpdateQueue.Count<2)
            {
                profileUpdateQueue.Add(callback);
            }
            Log.D("add. count now is {0}", profileUpdateQueue.Count);
        }
    }
}
