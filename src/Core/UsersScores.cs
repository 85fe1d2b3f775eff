/*
 * Holds a float score for the local user and the opponent.
 */
namespace Core
{
	public class UsersScores
	{
		public float localUserScore;
		public float opponentScore;
	}
}
