/*
 * Bridges the local game and the multiplayer server: moves, boosters and game-ending requests go
 * in, and match state comes back through reactive properties and observables. TryMakeMove reports
 * its outcome through the subject passed to it, whereas MakeBooster returns an observable of
 * results.
 */
using System;
using System.Collections.Generic;
using Controller;
using Model;
using UniRx;

namespace Core
{
    public interface IServerMultiplayerBridge
    {
        /// <summary>
        /// forceMove defaults to false and both update kinds default to Default, so a plain call
        /// needs only the tableaus and card count.
        /// </summary>
        void TryMakeMove(
            Subject<CardsActionResult> subject,
            int fromTableau,
            int cardsCount,
            int toTableau,
            bool forceMove = false,
            ETableauUpdate tableauUpdateType = ETableauUpdate.Default, ECardUpdate cardUpdateType = ECardUpdate.Default);

        bool CanUseUndoOnNextMove();

        void TryMakeMeStuck();

        void TryEndMyGame(WinType reason);

        IObservable<CardsActionResult> MakeBooster(BoosterType boosterType, int tableauId);

        IReadOnlyReactiveProperty<String> WinnerObserver { get; }

        IReadOnlyReactiveProperty<String> GameFinishObserver { get; }

        IObservable<String> UserStartFinishTimerObserver { get; }

        IReadOnlyReactiveProperty<DateTime> FinishTimeObserver { get; }

        IReadOnlyReactiveProperty<String> UserStuckObserver { get; }

        IMultiplayerUserProvider LocalUser { get; }

        IGameRulesProvider Rules { get; }
        string CurrentMatchId { get; }
        bool IsTrackable { get; }
        UserContainer localUser { get; set; }

        /// <summary>
        /// Unlike TryMakeMove, returns its result directly and takes the tableaus and card map as
        /// arguments; pushToBack defaults to false.
        /// </summary>
        CardsActionResult PushCardsFromTo(
            RuntimeTableauInfo fromT,
            RuntimeTableauInfo toT,
            IEnumerable<int> cards,
            Dictionary<int, RuntimeCardInfo> allCards,
            bool _wasMoveAtThisStock,
            bool pushToBack = false);
        DebugBotInfo DebugBotInfo { get; set; }
        System.Action OnDeskUpdated { get; set; }

    }
}
