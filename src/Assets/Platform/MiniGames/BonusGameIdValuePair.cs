/*
 * Serializable pair that maps a bonus game id to its scene.
 */
using System;

namespace Assets.Platform.MiniGames
{
	[Serializable]
	public class BonusGameIdValuePair
	{
		public string BonusGameId;
		public string Scene;
	}
}
