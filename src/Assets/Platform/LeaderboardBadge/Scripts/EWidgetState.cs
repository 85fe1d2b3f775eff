namespace Assets.Platform.LeaderboardBadge.Scripts
{
    /// <summary>
    /// What the leaderboard badge shows: the player's place or the time left.
    /// </summary>
    public enum EWidgetState
    {
        place,
        timer
    }
}
