/*
 * Base for bot strategies: each keeps its rule item and the bridge, is initialised with the shared
 * cloned desk state and history, and then answers GetMove one move at a time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.WebApi.Models;
using Controller;
using Model;
using UniRx;

namespace Core
{
	public abstract class AiStrategy
	{
		public AiRuleItem Rule { get; private set; }
		protected readonly IServerMultiplayerBridge sBridge;

		public abstract void Init(Dictionary<int, RuntimeTableauInfo> tableaus, Dictionary<int, RuntimeCardInfo> cards, ReactiveCollection<CardsActionResult> gameHistory = null);

		public abstract AiMove GetMove();

		protected readonly Random randomizer = new Random();

		protected AiStrategy(AiRuleItem rule, IServerMultiplayerBridge sBridge)
		{
			Rule = rule;
			this.sBridge = sBridge;
		}

		/// <summary>
		/// Scores a move by source and target type: waste to desk 5, waste to foundation 10, desk
		/// to desk 6 and desk to foundation 15, the last two only while the source column still has
		/// a closed card; anything else scores 0.
		/// </summary>
		protected int GetMoveProfit(AiMove aiMove, Dictionary<int, RuntimeTableauInfo> tableaus, Dictionary<int, RuntimeCardInfo> cards)
		{
			RuntimeTableauInfo fromTableau = tableaus[aiMove.fromId];
			RuntimeTableauInfo toTableau = tableaus[aiMove.toId];
			
			if (fromTableau.type == TableauType.Waste && toTableau.type == TableauType.Desk)
				return 5;

			if (fromTableau.type == TableauType.Waste && toTableau.type == TableauType.Foundation)
				return 10;

			if (fromTableau.type == TableauType.Desk && toTableau.type == TableauType.Desk &&
			    fromTableau.cards.Any(c => cards[c].IsOpened == false)) return 6;

			if (fromTableau.type == TableauType.Desk && toTableau.type == TableauType.Foundation &&
			    fromTableau.cards.Any(c => cards[c].IsOpened == false)) return 15;

			return 0;

		}
	}
}
