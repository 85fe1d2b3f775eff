/*
 * Leaderboard DTO with its type, period, sort field and order, prizes by place, a list of scores
 * and the current user's own score entry.
 */
using System;
using System.Collections.Generic;

namespace Assets.Platform.WebApi.DTO
{
    public class LeaderboardViewModel
    {
        public LeaderboardViewModel() { }

        public string Id { get; set; }

        public string ConfigId { get; set; }

        public string Name { get; set; }

        public string Title { get; set; }

        public string Description { get; set; }

        public LeaderboardType Type { get; set; }

        /// <summary>
        /// Nullable, so a leaderboard sent without an end date keeps null here.
        /// </summary>
        public DateTime? EndDate { get; set; }

        public Period Period { get; set; }

        public string SortBy { get; set; }

        public SortOrder SortOrder { get; set; }

        public List<LeaderboardPrize> Prizes { get; set; }

        public List<LeaderboardScoreViewModel> Scores { get; set; }

        public LeaderboardScoreViewModel UserScore { get; set; }
    }
}
