/*
 * Holds runtime links for the gameplay scene: card mediators keyed by card id, local and opponent
 * tableau mediators keyed by id, GUI references and callbacks. RemoveAll clears the dictionaries
 * and nulls the mediator and icon references. It leaves OnCardUpdate, OnCardOpenned, DebugBotInfo
 * and AllDataCollected as they are.
 */
using System;
using System.Collections.Generic;
using Mediator;
using UniRx;
using UnityEngine;

namespace Model
{
	public class RuntimeLinksModel : ModelBase
	{
		public readonly Dictionary<int, CardViewMediator> cardsPool = new Dictionary<int, CardViewMediator>();
		public readonly Dictionary<int, MediatorBase> localTableauMediators = new Dictionary<int, MediatorBase>();
		public readonly Dictionary<int, OpponentFoundationMediator> opponentMediators = new Dictionary<int, OpponentFoundationMediator>();
		public UsersPanelMediator usersPanelMediator;

		public GameplayWindowMediator gameplayWindowMediator;

		public RectTransform OpponentIcon;

		/// <summary>
		/// A separate field from usersPanelMediator above, differing only in case; RemoveAll clears
		/// both.
		/// </summary>
		public UsersPanelMediator UsersPanelMediator;
		public Action<Vector3> OnCardUpdate;
		public Action<Vector3> OnCardOpenned;
		public Core.DebugBotInfo DebugBotInfo;
		public ReactiveProperty<bool> AllDataCollected = new ReactiveProperty<bool>(false);

		public void RemoveAll()
		{
			UsersPanelMediator = null;
			cardsPool.Clear();
			localTableauMediators.Clear();
			opponentMediators.Clear();
			OpponentIcon = null;
			usersPanelMediator = null;
			gameplayWindowMediator = null;
		}
	}
}
