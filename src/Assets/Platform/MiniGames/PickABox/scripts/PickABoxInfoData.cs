/*
 * Mini-game info data plus this game's flattened prize and pick histories.
 */
namespace Assets.Platform.MiniGames.PickABox.scripts
{
    public class PickABoxInfoData : MiniGamesInfoData
    {
        public long[] LinesHistory { get; set; }
        public long[] ChoiceHistory { get; set; }
    }
}
