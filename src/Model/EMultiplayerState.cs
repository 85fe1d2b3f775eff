/*
 * Multiplayer states from Disconnected to Playing, including Refuse and MatchingFinished.
 */
namespace Model
{
    public enum EMultiplayerState
    {
        Disconnected,
        Prepare,
		Refuse,
        Matching,
		MatchingFinished,
        Playing
    }
}
