/*
 * Describes one player in a match: ids, own desk, booster usage, step and joker counters, score
 * and XP streams, plus calls for moves, boosters, jokers and surprise animations.
 * IOpponentDeskModel gives the matching view of the opponent's foundations, cards and update
 * streams. MakeMove returns its result as an observable, whereas MakeMoveInstant returns nothing.
 */
using Controller;
using Core;
using System;
using UniRx;

namespace Model
{
    public interface IMultiplayerUserProvider
	{
		string UserId { get; }
		string OpponentId { get; }
		IUserDeskModel Desk { get; }
		bool BoardComleted { get; }
		BoostersUsageModel BoostersUsage { get; }
		int StepsCount { get; set; }
	    int JokersCount { get; set; }
	    IObservable<AddBonusData> ScoreUpdateStream { get; }
	    IObservable<AddBonusData> XpUpdaterStream { get; }
		IOpponentDeskModel OpponentFoundations { get; }

		IObservable<Unit> OutOfCoinsStream { get; }
		IObservable<BoosterType> BoosterBuy { get; }
		/// <summary>
		/// A settable reactive collection of move results, so observers can follow changes to the
		/// history.
		/// </summary>
		ReactiveCollection<CardsActionResult> movesHistory { get; set; }

        #region Methods

        void EndMyGame(WinType reason);
		void UseBooster(BoosterType boosterType);
		IObservable<CardsActionResult> MakeMove(int fromTableau, int cardsCount, int toTableau, bool forceMove = false);
        void MakeMoveInstant(int fromTableau, int cardsCount, int toTableau, bool forceMove = false);
		void MakeJoker(int tableauId);
		void CompleteJoker();
		void StartJokerBombAnimation();
		void StartSurpriseAnimation();
		void CompleteSurpriseAnimation();
		bool CollectTutorialCards(int foundationId);
		bool NextCardIsSurprise(int currentCardId, int cardOwnerTableau);
		#endregion

		IShopContext ShopContext { get; }
		
		/// <summary>
		/// Booster availability is exposed as read-only reactive flags for Hint, Undo and Magnet;
		/// Joker has no such flag here.
		/// </summary>
		IReadOnlyReactiveProperty<bool> HintEnabled { get; }
		
		IReadOnlyReactiveProperty<bool> UndoEnabled { get; }
		
		IReadOnlyReactiveProperty<bool> MagnetEnabled { get; }

	}

	public interface IOpponentDeskModel
	{
		float ScoreCapacity { get; }
		System.Collections.Generic.Dictionary<int, RuntimeTableauInfo> Foundations { get; }
		IObservable<TableuUpdateCommand> JokerObserver { get; }
		IObservable<TableuUpdateCommand> TableauUpdateObserver { get; }
		IObservable<CardUpdateCommand> CardUpdateObserver { get; }
		IReadOnlyReactiveProperty<float> ScoreObserver { get; }
		IObservable<AddBonusData> XpUpdatingStream { get; }
		/// <summary>
		/// Unlike the other streams here, the score stream has a setter, so it can be replaced.
		/// </summary>
		IObservable<AddBonusData> ScoreUpdatingStream { get; set; }
		System.Collections.Generic.Dictionary<int, RuntimeCardInfo> Cards  { get; }

		void PrintDeskDebugInfo ();
		bool WasFoundationCardClaimed (BaseCardInfo card);
	}
}
