/*
 * Result of one AI move: an outcome code plus source and target ids and the action card ids used.
 */
namespace Core 
{ 
	public class AiMove
	{
		public enum Result
		{
			MoveFailed,
			MoveSuccess,
			Stuck,
			SkipStrategy,
			UseJoker,
			Tutorial_Idle
		}

		public readonly int fromId, toId;
		public readonly int[] actionCardIds;
		public readonly Result result;

		/// <summary>
		/// Outcome-only form: fromId and toId stay 0 and actionCardIds stays null.
		/// </summary>
		public AiMove (Result result)
		{
			this.result = result;
		}

		public AiMove(Result result, int fromId, int toId, int[] actionCardIds)
		{
			this.fromId = fromId;
			this.toId = toId;
			this.actionCardIds = actionCardIds;
			this.result = result;
		}
	}
}
