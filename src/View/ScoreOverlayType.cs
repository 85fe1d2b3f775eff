namespace View
{
    /// <summary>
    /// Style of a floating score text: the player's score, the player's XP or the opponent's score.
    /// </summary>
    public enum ScoreOverlayType
    {
        score,
        xp,
        oponentScore
    }
}
