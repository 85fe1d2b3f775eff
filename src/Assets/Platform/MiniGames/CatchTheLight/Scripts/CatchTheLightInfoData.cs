/*
 * Game info data that adds the index of the prize step reached; CatchTheLightGame uses -1 for no
 * step reached yet.
 */
namespace Assets.Platform.MiniGames.CatchTheLight.Scripts
{
    public class CatchTheLightInfoData : MiniGamesInfoData
    {
        public int CurrentStreakIndex { get; set; }
    }
}
