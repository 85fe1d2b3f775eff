/*
 * Keeps released Unity objects in lists keyed by the exact generic type T, so an object pushed
 * under a base type is not found under a derived type. Pull removes and returns the oldest entry.
 * Callers must check HasObject first, because Pull on an existing but empty list throws
 * ArgumentOutOfRangeException.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Model
{
	internal class ObjectsPool
	{
		private readonly Dictionary<Type, List<UnityEngine.Object>> pool = new Dictionary<Type, List<UnityEngine.Object>>();

		public bool HasObject<T>() 
			where T : UnityEngine.Object
		{
			return pool.ContainsKey(typeof (T)) && pool[typeof (T)].Count > 0;
		}

		public void Push<T>(T obj)
			where T : UnityEngine.Object
		{
			if (!pool.ContainsKey(typeof (T)))
			{
				pool.Add(typeof (T), new List<UnityEngine.Object>());
			}

			pool[typeof (T)].Add(obj);
		}

		public T Pull<T>() 
			where T : UnityEngine.Object
		{
			if (pool.ContainsKey(typeof (T)))
			{
				var obj = pool[typeof (T)][0];
				pool[typeof (T)].RemoveAt(0);

				return obj as T;
			}

			return null;
		}
	}
}
