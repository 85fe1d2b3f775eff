/*
 * Leaderboard score entry DTO holding position, score and the user's id, name and avatar.
 */
namespace Assets.Platform.WebApi.DTO
{
    public class LeaderboardScoreViewModel
    {
        public LeaderboardScoreViewModel() { }

        public int Position { get; set; }

        public long Score { get; set; }

        public string UserId { get; set; }

        public string UserName { get; set; }

        public string UserAvatar { get; set; }
    }
}
