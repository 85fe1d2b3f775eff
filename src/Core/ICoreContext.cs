/*
 * Groups the input, multiplayer, shop and window contexts with Unity-style coroutine and object
 * lookup helpers and a profile refresh; ICoreProvider adds typed model lookup.
 */
using System;
using System.Collections;
using Assets.Scripts.WebApi.Models;
using Model;
using UnityEngine;

namespace Core
{
    public interface ICoreContext
    {
        IUnityInputContext InputContext { get; }
        IMultiplayerContext MultiplayerContext { get; }
        IShopContext ShopContext { get; }
        IWindowContext WindowContext { get; }

        Coroutine StartCoroutine(IEnumerator routine);
        void StopCoroutine(Coroutine coroutine);
        T FindObjectOfType<T>() where T : UnityEngine.Object;
        T[] FindObjectsOfType<T>() where T : UnityEngine.Object;

        /// <summary>
        /// The callback defaults to null, so callers may request a refresh without supplying one.
        /// </summary>
        void UpdateUserProfile(Action<SkUserProfile> callback = null);
    }

    public interface ICoreProvider
    {
	    ICoreContext Context { get; }
	    T GetModel<T>() where T : ModelBase;
    }
}
