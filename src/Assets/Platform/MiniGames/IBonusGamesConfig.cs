namespace Assets.Platform.MiniGames
{
    public interface IBonusGamesConfig
    {
        /// <summary>
        /// The scene that holds the bonus game, or null when none is configured.
        /// </summary>
        string GetSceneNameBonusGameId(string bonusGameId);
    }
}
