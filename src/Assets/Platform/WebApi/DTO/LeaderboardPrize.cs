/*
 * CountableItem extended with the leaderboard place it rewards and an image id.
 */
namespace Assets.Platform.WebApi.DTO
{
    public class LeaderboardPrize : CountableItem
    {
        public LeaderboardPrize() { }

        public long Place { get; set; }

        public string ImageId { get; set; }
    }
}
