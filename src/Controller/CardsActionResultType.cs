/*
 * Enumerates card action outcomes, from failed moves to applied boosters and surprise cards.
 */
namespace Controller
{
	public enum CardsActionResultType
	{
		MoveFailed,
		MoveSuccess,
		UpdateFailed,
		OpenSuccess,
		CloseSuccess,
		BoosterApplySuccess,
		BossterApplyFailed,
		SurpticeCardSuccess
	}
}
