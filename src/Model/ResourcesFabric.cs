/*
 * Loads assets through Resources. The default card collection comes from a fixed path. A view
 * prefab comes from "Prefabs/" plus the type name, so a type named X loads Prefabs/X;
 * Resources.Load returns null when nothing is found.
 */
using Helper;
using View;
using UnityEngine;

namespace Model
{
	public static class ResourcesFabric
	{
		public static CardsVisualCollection GetDefaultDeck()
		{
			return Resources.Load<CardsVisualCollection>("Data/CardCollections/DefaultCardCollection");
		}

		public static T GetViewPrefab<T>()
			where T : Object
		{
			var viewName = typeof (T).Name;
			return Resources.Load<T>("Prefabs/" + viewName);
		}
	}
}
