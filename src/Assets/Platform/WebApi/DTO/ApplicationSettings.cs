/*
 * Application settings DTO carrying a single leaderboard prize label id.
 */
namespace Assets.Platform.WebApi.DTO
{
    public class ApplicationSettings
    {
        public ApplicationSettings() { }

        public string LeaderboardPrizeLabelId { get; set; }
    }
}
