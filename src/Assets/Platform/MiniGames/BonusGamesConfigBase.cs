/*
 * Singleton config base that resolves bonus game ids to scene names through an inspector-edited
 * list.
 */
using System.Collections.Generic;
using Assets.Platform.Common;
using UnityEngine;

namespace Assets.Platform.MiniGames
{
	public abstract class BonusGamesConfigBase<T> : ScriptableSingleton<T>
		where T : ScriptableSingleton<T>
	{
		[SerializeField]
		protected Object BonusGameIdsClass;
		[SerializeField]
		protected List<BonusGameIdValuePair> BonusGameIdsMap = new List<BonusGameIdValuePair>();
		
		/// <summary>
		/// Linear search where the first entry with a matching id decides. An empty scene logs a
		/// warning and returns null, and an unknown id returns null silently.
		/// </summary>
		protected string GetSceneNameBonusGameId(string bonusGameId)
		{
			for (var i = 0; i < BonusGameIdsMap.Count; i++)
			{
				if (BonusGameIdsMap[i].BonusGameId != bonusGameId) continue;
				var sceneName = BonusGameIdsMap[i].Scene;
				if (!string.IsNullOrEmpty(sceneName)) return BonusGameIdsMap[i].Scene;
				Debug.LogWarning("Have no scene for this id: " + bonusGameId);
				return null;
			}
			return null;
		}
	}
}
