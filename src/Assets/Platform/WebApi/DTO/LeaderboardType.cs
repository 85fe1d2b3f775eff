/*
 * DTO naming a leaderboard type with its own id and the app id.
 */
namespace Assets.Platform.WebApi.DTO
{
    public class LeaderboardType
    {
        public LeaderboardType() { }

        public string Id { get; set; }

        public string AppId { get; set; }

        public string Name { get; set; }
    }
}
