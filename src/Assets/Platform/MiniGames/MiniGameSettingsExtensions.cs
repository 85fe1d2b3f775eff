/*
 * A game is open only when its settings exist, are enabled, and unlock at or below the player's
 * level.
 */
namespace Assets.Platform.MiniGames
{
    public static class MiniGameSettingsExtensions
    {
        public static bool IsGameAccessible(this IMiniGameSettings settings, int playerLevel)
        {
            return settings != null && settings.Enabled && !(settings.UnlockLevel > playerLevel);
        }
    }
}
