/*
 * Small helpers for Unity objects and collections. Actions, disposables and objects are used only
 * when not null, a component is fetched or added, children are enumerated, a transform is reset,
 * and lists are rotated or searched.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Platform.Common
{
    public static class PlatformExtensions
    {
        public static void SafeInvoke(this Action action)
        {
            if (action != null)
                action();
        }

        public static void SafeInvoke<T>(this Action<T> action, T arg)
        {
            if (action != null)
                action(arg);
        }

        public static void SafeDispose(this IDisposable disposable)
        {
            if (disposable != null)
                disposable.Dispose();
        }

        /// <summary>
        /// The null test uses Unity's comparison, so a destroyed GameObject is skipped as well as a
        /// missing one.
        /// </summary>
        public static void SetActiveSafe(this GameObject gameObject, bool value)
        {
            if (gameObject != null)
                gameObject.SetActive(value);
        }

        public static void SetActiveSafe(this Component component, bool value)
        {
            if (component != null)
                component.gameObject.SetActive(value);
        }

        public static T GetComponentOrAdd<T>(this GameObject gameObject) where T : Component
        {
            var component = gameObject.GetComponent<T>();
            if (component == null)
                component = gameObject.AddComponent<T>();
            return component;
        }

        /// <summary>
        /// The direct children, in sibling order.
        /// </summary>
        public static IEnumerable<Transform> GetChildren(this Transform transform)
        {
            // This is lazy: childCount is read on every step, so children added or removed during
            // iteration change what is yielded.
            for (var i = 0; i < transform.childCount; i++)
                yield return transform.GetChild(i);
        }

        public static void ResetLocal(this Transform transform)
        {
            transform.localPosition = Vector3.zero;
            transform.localRotation = Quaternion.identity;
            transform.localScale = Vector3.one;
        }

        /// <summary>
        /// A new list rotated left by count: Shift(1) of [a, b, c] gives [b, c, a].
        /// </summary>
        public static List<T> Shift<T>(this List<T> list, int count)
        {
            // The second modulo keeps negative counts in range. For Shift(-1) of [a, b, c], the
            // first index read is ((0 - 1) % 3 + 3) % 3 = 2, giving [c, a, b]. An empty list never
            // reaches the division.
            var result = new List<T>(list.Count);
            for (var i = 0; i < list.Count; i++)
                result.Add(list[((i + count) % list.Count + list.Count) % list.Count]);
            return result;
        }

        /// <summary>
        /// Index of the first item that matches, or -1.
        /// </summary>
        public static int IndexOf<T>(this IEnumerable<T> source, Func<T, bool> predicate)
        {
            // The source is enumerated once, and enumeration stops at the first match.
            var index = 0;
            foreach (var item in source)
            {
                if (predicate(item))
                    return index;
                index++;
            }
            return -1;
        }
    }
}
