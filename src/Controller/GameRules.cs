/*
 * Declares the rules provider, which reports score values for each action and checks card
 * interaction and moves, plus the WinType enum for how a game ends.
 */
using Mediator;
using Model;
using System.Collections.Generic;
using Core;
using UniRx;
using UnityEngine;

namespace Controller
{
    public interface IGameRulesProvider
    {
	    int ScoreForCardInFoundationAsSecond { get; }
	    int ScoreForCardInFoundationAsFisrt { get; }
	    int ScoreForOpenCard { get; }
	    int ScoreForMoveFromWaste { get; }
        bool CanInteractWithCard(RuntimeCardInfo card);
        /// <summary>
        /// Takes tableau and card maps explicitly, such as those from IUserDeskModel.CloneTableaus
        /// and CloneCards, instead of relying on implicit state.
        /// </summary>
        bool CanInteractWithCard(RuntimeCardInfo card, Dictionary<int, RuntimeTableauInfo> tableaus, Dictionary<int, RuntimeCardInfo> cards);
        bool CanPushCardsTo(IEnumerable<int> cardIds, int tableauId);
        bool CanPushCardsTo(IEnumerable<int> cardIds, int tableauId, Dictionary<int, RuntimeTableauInfo> tableaus, Dictionary<int, RuntimeCardInfo> cards);
    }


    public enum WinType
	{
		BoardCompleted,
		Stuck,
		Surrendering
	}
}
