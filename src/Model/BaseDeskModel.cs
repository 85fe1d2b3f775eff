/*
 * Holds one player's desk state: cards and tableaus keyed by id, plus reactive streams that
 * announce tableau updates, card updates, score bonuses and XP bonuses. Derived desks fill the
 * pools and push onto the protected subjects, and subscribers read them through the public
 * observer properties. A score bonus passed to AddScoreBonus goes through a private subject whose
 * subscription adds it to the running score that ScoreObserver exposes read-only. Per-suit claimed
 * ranks, closed-at-start card ids and already-used card ids let callers detect first-time card
 * events.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UniRx;
using UnityEngine;

namespace Model
{
	public class BaseDeskModel
	{
		protected readonly Subject<TableuUpdateCommand> TableauUpdateStream = new Subject<TableuUpdateCommand>();
		protected readonly Subject<CardUpdateCommand> CardUpdatedStream = new Subject<CardUpdateCommand>();
		protected Dictionary<int, RuntimeCardInfo> CardsPool = new Dictionary<int, RuntimeCardInfo>();
		protected Dictionary<int, RuntimeTableauInfo> TableauPool = new Dictionary<int, RuntimeTableauInfo>();
		protected List<int> UsedCards;
		protected readonly List<int> ClosedAtStartCards = new List<int>();
		private readonly Subject<Controller.AddBonusData> _scoreUpdateStream = new Subject<Controller.AddBonusData>();
		private readonly Subject<Controller.AddBonusData> _xpUpdateStream = new Subject<Controller.AddBonusData>();
		private readonly ReactiveProperty<float> _userScore = new FloatReactiveProperty(0);

		public Dictionary<CardSuits, CardRanks> ClaimedCards = new Dictionary<CardSuits, CardRanks>();

		public float ScoreCapacity { get; set; }
		public IObservable<Controller.AddBonusData> ScoreUpdatingStream { get; set; }
		public IObservable<Controller.AddBonusData> XpUpdatingStream { get; private set; }
		public IObservable<TableuUpdateCommand> TableauUpdateObserver { get; protected set; }
		public IObservable<CardUpdateCommand> CardUpdateObserver { get; protected set; }
		public IReadOnlyReactiveProperty<float> ScoreObserver { get; protected set; }
		public Dictionary<int, RuntimeCardInfo> Cards { get { return CardsPool; } }

		protected BaseDeskModel()
		{
			_userScore.Value = 0;
			ScoreUpdatingStream = _scoreUpdateStream;
			ScoreObserver = _userScore.ToReadOnlyReactiveProperty();
			// Set up in the constructor, so every bonus pushed through AddScoreBonus raises the
			// score: a score of 10 plus a bonus with addAmount 5 gives 15. The subscription is on
			// the private subject, so it keeps working even if ScoreUpdatingStream is reassigned.
			_scoreUpdateStream.Subscribe(s => { _userScore.Value += s.addAmount; });
			XpUpdatingStream = _xpUpdateStream;
			TableauUpdateObserver = TableauUpdateStream;
			CardUpdateObserver = CardUpdatedStream;
			UsedCards = new List<int>();
		}

		public void PrintDeskDebugInfo()
		{
			Debug.Log("---------------DESK STATUS-------------------");
			foreach (var tableau in TableauPool.Values)
			{
				var debugInfo = TableauDebugInfo(tableau, Cards);
				Debug.Log(debugInfo);
			}
		}

		public string TableauDebugInfo(RuntimeTableauInfo tableau, Dictionary<int, RuntimeCardInfo> cards)
		{
			// Each card id in the tableau is looked up directly, so an id that is missing from
			// cards throws KeyNotFoundException.
			var arr = tableau.cards.Select(x => cards[x].ToStringColorFull()).ToArray();
			var cardsStr = string.Join(string.Empty, arr);
			var res = $"{string.Empty}{tableau.type} {tableau.tableauId}:  {cardsStr}";
			return res;
		}

		/// <summary>
		/// Keeps the lowest rank claimed per suit, comparing the enum's underlying values: claiming
		/// Five and then Three stores Three, and a later Seven leaves Three in place.
		/// </summary>
		public void ClaimFoundationCard(BaseCardInfo card)
		{
			if (ClaimedCards.ContainsKey(card.Suit) == false)
			{
				ClaimedCards.Add(card.Suit, card.Rank);
			}
			else
			{
				if (ClaimedCards[card.Suit] > card.Rank)
				{
					ClaimedCards[card.Suit] = card.Rank;
				}
			}
		}

		public bool WasFoundationCardClaimed(BaseCardInfo card)
		{
			if (ClaimedCards.ContainsKey(card.Suit) == false) return false;

			// A card counts as claimed when its rank is at or above the stored lowest rank: with
			// Three stored, Three and Five return true and Two returns false.
			return (ClaimedCards[card.Suit] <= card.Rank);
		}

		/// <summary>
		/// With markAsOpened true, a matching id is removed, so the next call for that id returns
		/// false; with false, the call only checks.
		/// </summary>
		public bool WasCardClosedAtStart(int cardId, bool markAsOpened)
		{
			var res = ClosedAtStartCards.Contains(cardId);
			if (res && markAsOpened)
			{
				ClosedAtStartCards.Remove(cardId);
			}
			return res;
		}

		public void AddScoreBonus(Controller.AddBonusData bonus)
		{
			_scoreUpdateStream.OnNext(bonus);
		}

		public void AddXpBonus(Controller.AddBonusData bonus)
		{
			_xpUpdateStream.OnNext(bonus);
		}

		/// <summary>
		/// Returns true only on the first call for each id, because that call records the id in
		/// UsedCards; every later call for the same id returns false.
		/// </summary>
		public bool IsCardMovesFromWasteToDeskFirstTime(int cardId)
		{
			var isUsedAltready = UsedCards.Contains(cardId);
			if (isUsedAltready == false)
			{
				UsedCards.Add(cardId);
			}

			return (isUsedAltready == false);
		}
	}
}
