/*
 * User progress: level data, an Elo record of rating, total matches and wins, and a custom
 * settings object of type TSet chosen by the caller.
 */
using System;

namespace Assets.Platform.WebApi.DTO
{
	public class UserProgress<TSet> where TSet : new()
	{
        #region LevelParams
        public UserLevelModel UserLevel { get; set; }
        #endregion

        /// <summary>
        /// Nothing here creates Custom despite the new() constraint; it holds default(TSet) until
        /// it is set or deserialized.
        /// </summary>
        public TSet Custom { get; set; }

		public Elo Elo { get; set; }
	}

	public class UserLevelModel
    {
        #region LevelParams
        public int Level { get; set; }

        /// <summary>
        /// Level runs alongside MaxLevel; Xp is the user's experience total as a long.
        /// </summary>
        public int MaxLevel { get; set; }

        public long Xp { get; set; }

        [Obsolete("Use levels table")]
        public long CurrentLevelXp { get; set; }

        [Obsolete("Use levels table")]
        public long NextLevelXp { get; set; }

        [Obsolete("Use levels table")]
        public long NextFollowingLevelXp { get; set; }
        #endregion
    }

    public class Elo
	{
		public int Raiting { get; set; }
		public int TotalMatches { get; set; }
		public int WinsCount { get; set; }
	}
}
