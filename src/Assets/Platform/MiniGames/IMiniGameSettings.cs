namespace Assets.Platform.MiniGames
{
    /// <summary>
    /// What every bonus game's settings share: whether it is on and the level that unlocks it.
    /// </summary>
    public interface IMiniGameSettings
    {
        bool Enabled { get; }
        long UnlockLevel { get; }
    }
}
