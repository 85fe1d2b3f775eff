using Assets.Platform.Common;

namespace Assets.Platform.MiniGames
{
    /// <summary>
    /// The bonus games' id-to-scene map, loaded from Resources/BonusGamesConfig.
    /// </summary>
    [FilePath("")]
    public class BonusGamesConfig : BonusGamesConfigBase<BonusGamesConfig>, IBonusGamesConfig
    {
        string IBonusGamesConfig.GetSceneNameBonusGameId(string bonusGameId)
        {
            return GetSceneNameBonusGameId(bonusGameId);
        }
    }
}
