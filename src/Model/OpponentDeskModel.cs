/*
 * Builds a view of another player's desk that shares the dictionaries and streams of a
 * UserDeskModel instead of copying them. Foundations builds a new dictionary on each call, holding
 * only foundation tableaus.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UniRx;

namespace Model
{
	/// <summary>
	/// This is a proxy, which sends info about changed cards, but doesn't copy cards by value.
	/// </summary>
	public class OpponentDeskModel : BaseDeskModel, IOpponentDeskModel
	{
		public IObservable<TableuUpdateCommand> JokerObserver { get; protected set; }
		
		public Dictionary<int, RuntimeTableauInfo> Foundations
		{
			get
			{
				return TableauPool.Where(p => p.Value.type == TableauType.Foundation).ToDictionary(p => p.Key, p => p.Value);
			}
		}

		public static IOpponentDeskModel ToModelProxy(UserDeskModel userDeskModel)
		{
			// The card pool, tableau pool and ClaimedCards are assigned by reference, so changes
			// on the user desk show up here. Tableau updates are narrowed to foundations, and
			// joker updates to ByJoker commands.
			var result = new OpponentDeskModel
			{
				CardsPool = userDeskModel.Cards,
				TableauPool = userDeskModel.Tableaus,
				JokerObserver = userDeskModel.TableauUpdateObserver.Where(update => update.updateType == ETableauUpdate.ByJoker),
				TableauUpdateObserver = userDeskModel.TableauUpdateObserver.Where(t => t.runtimeTableauInfo.type == TableauType.Foundation),
				CardUpdateObserver = userDeskModel.CardUpdateObserver,
				ScoreObserver = userDeskModel.ScoreObserver,
				ScoreUpdatingStream = userDeskModel.ScoreUpdatingStream,
				ClaimedCards = userDeskModel.ClaimedCards
			};

			return result;
		}
	}
}
