/*
 * Runs card-game moves for the local player in-process, without a server, and keeps the desk, move
 * history, score and match outcome up to date. TryMakeMove is the main entry. It checks a move
 * against Rules, moves card ids with PushCardsFromTo, appends the result to movesHistory, and then
 * handles opening cards, scoring through StartGamePlayEvent, and end-of-board checks. MakeBooster
 * applies the joker and undo one frame later, and undo reads movesHistory back, so the order in
 * which entries are appended matters. Match end goes through the shared GameRoomEvents:
 * TryEndMyGame fills finishedUsers and winnerStream, and the constructor turns those into
 * WinnerObserver and analytics reports. localUser must be assigned before any move or room event,
 * since nearly every member dereferences it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Platform.WebApi;
using Assets.Scripts;
using Assets.Scripts.WebApi;
using Assets.Scripts.WebApi.Models;
using Controller;
using Model;
using UniRx;
using UnityEngine;
using Utils;

namespace Core
{
    /// <summary>
    /// эмулятор бэкэнда. только чтоб проверить как будет себя вести игра без сервера и контроллера. 
    /// Потом вместо этого будет сервер!!
    /// </summary>
    public class ServerBridge : IServerMultiplayerBridge
    {
        /// <summary>
        /// Static, so all instances share it. TryEndMyGame overwrites it on every call with the
        /// EndGameTimer feature value, read as seconds.
        /// </summary>
        static TimeSpan GameEndWaitDuration;
        /// <summary>
        /// Holds the first winner id that arrives from either the score comparison or winnerStream.
        /// Later winner values are ignored.
        /// </summary>
        private readonly IReadOnlyReactiveProperty<string> _winnerObserver;
        private SkReportingService _skReportingService;
        private readonly FeaturesService _featuresService;

        #region Multiplayer events
        /// <summary>
        /// Raised after desk changes. TryMakeMove does not raise it when it called TryMakeOpen,
        /// because TryMakeOpen raises it itself unless a delayed open was scheduled.
        /// </summary>
        public System.Action OnDeskUpdated { get; set; }
        public IReadOnlyReactiveProperty<string> WinnerObserver => _winnerObserver;
        private GameRoomEvents eventsCore;

        /// <summary>
        /// Emits the user id of each entry added to finishedUsers.
        /// </summary>
        public IReadOnlyReactiveProperty<string> GameFinishObserver => eventsCore.finishedUsers.ObserveAdd().Select(a => a.Value.userId).ToReadOnlyReactiveProperty();
        /// <summary>
        /// Fed by TryEndMyGame when the first user finishes and the shared countdown starts.
        /// </summary>
        public IObservable<string> UserStartFinishTimerObserver => eventsCore.userStartFinishTimerStream;
        /// <summary>
        /// Carries the UTC deadline that TryEndMyGame computes for the first finisher.
        /// </summary>
        public IReadOnlyReactiveProperty<DateTime> FinishTimeObserver => eventsCore.finishTimeStream.ToReadOnlyReactiveProperty();
        /// <summary>
        /// Fed by TryMakeMeStuck, which SetMoveInThisStock calls when a stock pass produced no
        /// useful move.
        /// </summary>
        public IReadOnlyReactiveProperty<string> UserStuckObserver => eventsCore.userStuckStream.ToReadOnlyReactiveProperty();

        /// <summary>
        /// Multiplier applied to every XP amount awarded in StartGamePlayEvent, both in reports and
        /// in desk bonuses.
        /// </summary>
        private float _xpMultiplayer;
        private string _matchId;
        public IMultiplayerUserProvider LocalUser => localUser.User;
        public IGameRulesProvider Rules => localUser.Rules;

        /// <summary>
        /// Read lazily inside the subscriptions set up in the constructor, so it can be assigned
        /// after construction as long as that happens before any room event fires.
        /// </summary>
        public UserContainer localUser { get; set; }

        public string CurrentMatchId => _matchId;
        private readonly bool isTrackable;

        public bool IsTrackable => isTrackable;

        public DebugBotInfo DebugBotInfo { get; set; }

        /// <summary>
        /// Wires the shared room events to winner selection and analytics. Subscriptions are made
        /// here, but localUser is only dereferenced when events arrive. botInfo replaces
        /// DebugBotInfo only when it is non-null.
        /// </summary>
        public ServerBridge(GameRoomEvents roomEvents, float xpMultiplayer, string matchId, Location location, bool isTrackable, DebugBotInfo botInfo)
        {
            _location = location;
            _xpMultiplayer = xpMultiplayer;
            _matchId = matchId;
            this.isTrackable = isTrackable;

            if (botInfo != null)
                DebugBotInfo = botInfo;

            // Resolved from a static DI container, so that installer must already have run when a
            // bridge is built.
            _skReportingService = SKLoaderInstaller.DiContainer.Resolve<SkReportingService>();
            eventsCore = roomEvents;
            eventsCore.finishedUsers.ObserveCountChanged().Subscribe(c => Log.D("Finished users count {0}", c));
            // Fires once finishedUsers reaches two entries. The winner is whoever has more points:
            // the local desk score against the opponent foundation score. On a tie, the user with
            // the smaller finishTime wins. Example: scores 40 and 40, finish ticks 100 and 250, so
            // s[0] wins.
            var winner = eventsCore.finishedUsers.ObserveCountChanged().Where(c => c >= 2)
                .Select(_ =>
                {
                    if (localUser.UserDesk.ScoreObserver.Value > localUser.User.OpponentFoundations.ScoreObserver.Value)
                        return localUser.User.UserId;
                    else if (localUser.UserDesk.ScoreObserver.Value == localUser.User.OpponentFoundations.ScoreObserver.Value)
                    {
                        // With the count at two or more, indexes 0 and 1 exist. Only the first two
                        // finishers are compared.
                        List<FinishedUser> s = eventsCore.finishedUsers.ToList();
                        // Equal finish times fall through to s[1].
                        if (s[0].finishTime < s[1].finishTime)
                            return s[0].userId;
                        else
                            return s[1].userId;
                    }
                    else
                        return localUser.User.OpponentId;
                });
            // Reports a stuck win or stuck loss, meaning the result was decided by the score
            // comparison above. Nothing is sent for untracked bridges.
            winner.Subscribe(winnerId =>
            {
                if (winnerId == localUser.User.UserId)
                {
                    if (IsTrackable)
                        _skReportingService.Gameplay_StuckWin(matchId, localUser.UserDesk.ScoreObserver.Value, localUser.User.OpponentFoundations.ScoreObserver.Value);
                }
                else
                {
                    if (IsTrackable)
                        _skReportingService.Gameplay_StuckLose(matchId, localUser.UserDesk.ScoreObserver.Value, localUser.User.OpponentFoundations.ScoreObserver.Value);
                }
            });
            
            // Board completion and surrender outcomes arrive here through winnerStream and are
            // reported as ordinary wins or losses.
            eventsCore.winnerStream.Subscribe(winnerId =>
            {
                if (winnerId == localUser.User.UserId)
                {
                    if (IsTrackable)
                        _skReportingService.Gameplay_Win(matchId, localUser.UserDesk.ScoreObserver.Value, localUser.User.OpponentFoundations.ScoreObserver.Value);
                }
                else
                {
                    if (IsTrackable)
                        _skReportingService.Gameplay_Lose(matchId, localUser.UserDesk.ScoreObserver.Value, localUser.User.OpponentFoundations.ScoreObserver.Value);
                }
            });

            var winnerSubject = new Subject<string>();

            // Merges both winner sources and takes only the first value. Whichever outcome comes
            // first, score comparison or winnerStream, decides WinnerObserver.
            winner.Merge(eventsCore.winnerStream.AsObservable()).ToReadOnlyReactiveProperty().First().Subscribe(winnerId => { winnerSubject.OnNext(winnerId); });
            _winnerObserver = winnerSubject.ToReadOnlyReactiveProperty();

            // A local win triggers the WinGame XP award. -1 means no tableau is tied to the bonus.
            WinnerObserver.Where(u => u == localUser.User.UserId).Subscribe(u => { StartGamePlayEvent(-1, AddScoreEventType.WinGame); });
            
            _featuresService = Assets.Platform.PlatformInstaller.DiContainer.Resolve<FeaturesService>();
        }
        #endregion

        #region private

        private readonly System.Random randomizer = new System.Random();

        private Location _location;

        /// <summary>
        /// Set when a move touches a Desk, or a Foundation that is non-empty before the move. It is
        /// cleared when an empty Stock is reached. It is used to detect a stock pass with no useful
        /// move.
        /// </summary>
        private bool _isMoveAtThisStock = false;
        /// <summary>
        /// Snapshot of _isMoveAtThisStock from the previous move. It is stored in each move result
        /// so that Undo can restore the flags.
        /// </summary>
        private bool _wasMoveAtThisStock = false;

        /// <summary>
        /// Called with both tableaus of a move before the cards move, so counts are pre-move
        /// values. A Stock as source always holds cards, so the stuck check runs when cards go onto
        /// an empty Stock, such as recycling the waste. If no Desk or Foundation move happened
        /// since the previous check, the user is reported stuck.
        /// </summary>
        private void SetMoveInThisStock(RuntimeTableauInfo tableau)
        {
            switch (tableau.type)
            {
                case TableauType.Selection:
                case TableauType.Waste:
                case TableauType.Starter:
                    break;
                
                case TableauType.Foundation:
                    // A Foundation that is empty before the move, such as the one receiving its
                    // first card, does not count as a useful move.
                    if (tableau.cards.Count == 0)
                    {
                        return;
                    }
                    _isMoveAtThisStock = true;
                    break;
                
                case TableauType.Desk:
                    _isMoveAtThisStock = true;
                    break;
                
                case TableauType.Stock:
                    if (tableau.cards.Count != 0)
                    {
                        return;
                    }
                    
                    if (!_isMoveAtThisStock)
                    {
                        // Reports stuck before clearing the flag, so each empty-stock check starts
                        // a new pass.
                        TryMakeMeStuck();
                    }
                    _isMoveAtThisStock = false;
                    break;
            }
        }
 
        /// <summary>
        ///  эмулируем выполнение хода.
        ///  по результату, применяем изменения или нет
        /// </summary>
        public void TryMakeMove(Subject<CardsActionResult> subject, int fromTableau, int cardsCount, int toTableau, bool forceMove = false, ETableauUpdate tableauUpdateType = ETableauUpdate.Default, ECardUpdate cardUpdateType = ECardUpdate.Default)
        {
            // Set when TryMakeOpen is called, so that OnDeskUpdated is left to that call instead
            // of being raised twice.
            bool showov = false;
            RuntimeTableauInfo tableauFrom = null;
              // исходный стол из которого будем снимать ClassicCard. Это словари в которых изменения уже сделаны. А из которых получены данные для коммита.
            if (localUser.UserDesk.Tableaus.TryGetValue(fromTableau, out tableauFrom))
            {
                // Takes the top cardsCount ids in pile order. If cardsCount exceeds the pile size,
                // Skip gets a negative count and returns every card, and the count check below
                // rejects the move.
                List<int> cAll = tableauFrom.cards.Skip(tableauFrom.cards.Count - cardsCount).ToList();
         
                // forceMove skips the rules check but not the card count check.
                bool canPush = forceMove || localUser.Rules.CanPushCardsTo(cAll, toTableau);

                
                // если успешно, то обновляем состояние в этом словаре и отправим в ответ результат
                if (tableauFrom.cards.Count >= cardsCount && canPush)
                {
                    RuntimeTableauInfo tableauTo = null;
                    localUser.UserDesk.Tableaus.TryGetValue(toTableau, out tableauTo);

                    // Waste to Stock flips the pile. Example: waste [a,b,c] with c on top gives
                    // [c,b,a], so a ends on top of the stock.
                    if (tableauFrom.type == TableauType.Waste && tableauTo != null && tableauTo.type == TableauType.Stock)
                        cAll.Reverse();

                    // The history entry just before this move. It is used below to find the real
                    // source when a drag was split into a move to Selection and a move out of
                    // Selection.
                    CardsActionResult undoAction = localUser.User.movesHistory.Any() ? localUser.User.movesHistory.Last() : null;
                    // Stuck tracking runs before the destination is checked, so a move to an
                    // unknown tableau still updates the flags.
                    SetMoveInThisStock(tableauFrom);
                    if (tableauTo != null)
                    {
                        SetMoveInThisStock(tableauTo);
                    }
                    CardsActionResult moveResult = null;


                    // An unknown destination fails without touching the piles, and the method
                    // returns before OnDeskUpdated.
                    if (tableauTo != null)
                        moveResult = PushCardsFromTo(tableauFrom, tableauTo, cAll, LocalUser.Desk.Cards, _wasMoveAtThisStock);
                    else
                    {
                        Log.E("[ServerBridge]  + isUser: " + isTrackable + " onNext move result: " + CardsActionResultType.MoveFailed);
                        subject.OnNext(new CardsActionResult(CardsActionResultType.MoveFailed));
                        return;
                    }

                    // Snapshot taken after PushCardsFromTo, so the stored result carries the value
                    // from before this move.
                    _wasMoveAtThisStock = _isMoveAtThisStock;

                    if (tableauTo != null) 
                        localUser.User.movesHistory.Add(moveResult);

                    // Drops pick-up and put-back pairs before subscribers see the history.
                    RemoveUnnecessarySteps(localUser.User.movesHistory);
                    // Subscribers get the move result before the opening, scoring and completion
                    // side effects below run.
                    subject.OnNext(moveResult);

                    localUser.UserDesk.TableauWasUpdated(tableauFrom, tableauUpdateType);
                    localUser.UserDesk.TableauWasUpdated(tableauTo, tableauUpdateType);

                    //стали открытыми
                    cAll = moveResult.actionCardIds.ToList();
                    // Drawing from Stock to Waste opens each card and logs OpenSuccess per card.
                    // Moving cards into Stock closes them and logs CloseSuccess. Undo reverses
                    // these per card.
                    if (tableauFrom.type == TableauType.Stock && tableauTo.type == TableauType.Waste)
                        foreach (int i in cAll)
                        {
                            RuntimeCardInfo uCard = localUser.UserDesk.Cards[i];
                            uCard.IsOpened = true;
                            localUser.User.movesHistory.Add(new CardsActionResult(CardsActionResultType.OpenSuccess, i));
                        }
                    else if (tableauTo.type == TableauType.Stock)
                        foreach (int i in cAll)
                        {
                            RuntimeCardInfo uCard = localUser.UserDesk.Cards[i];
                            uCard.IsOpened = false;
                            localUser.User.movesHistory.Add(new CardsActionResult(CardsActionResultType.CloseSuccess, i));
                        }
                    else if (tableauTo.type == TableauType.Foundation && cardsCount == 1)
                    {
                        // Scores only single-card foundation moves. A card this desk already
                        // claimed earns nothing again. The score is first or second depending on
                        // whether the opponent has already claimed that card.
                        RuntimeCardInfo card = localUser.UserDesk.Cards[cAll.First()]; // только 1 карта
                        if (!localUser.UserDesk.WasFoundationCardClaimed(card))
                            StartGamePlayEvent(tableauTo.tableauId, localUser.User.OpponentFoundations.WasFoundationCardClaimed(card) ? AddScoreEventType.MoveToFoundationSecond : AddScoreEventType.MoveToFoundationFirst);

                        localUser.UserDesk.ClaimFoundationCard(card);
                        // 13 cards means a full foundation pile.
                        if (isTrackable && tableauTo.cards.Count == 13)
                            _skReportingService.Gameplay_CompleteFoundationSlot(_matchId, localUser.UserDesk.ScoreObserver.Value, localUser.User.OpponentFoundations.ScoreObserver.Value);
                        
                        if (localUser.UserDesk.IsCompleted)
                        {
                            // Matches with id tutorial_match never end through board completion
                            // here.
                            if (_matchId != "tutorial_match")
                                TryEndMyGame(WinType.BoardCompleted);
                        }
                    }
                    else if (tableauTo.type == TableauType.Desk && tableauFrom.type != TableauType.Desk)
                    {
                        // A card counts as coming from Waste when this move's source is Waste, or
                        // when the previous entry moved it from Waste into Selection. It scores
                        // only on its first Waste-to-Desk move.
                        if (tableauFrom.type == TableauType.Waste || (undoAction != null && undoAction.fromId != -1 && localUser.UserDesk.Tableaus[undoAction.fromId].type == TableauType.Waste))
                        {
                            if (localUser.UserDesk.IsCardMovesFromWasteToDeskFirstTime(cAll.First()))
                                StartGamePlayEvent(tableauTo.tableauId, AddScoreEventType.MoveFromWaste);
                        }
                    }

                    //открыть (реверс тестового хода!!!)
                    if (tableauFrom.type == TableauType.Selection
                        && undoAction != null && undoAction.fromId != toTableau && localUser.UserDesk.Tableaus.ContainsKey(undoAction.fromId))
                    {
                        // A drop from Selection opens the new top of the column the drag started
                        // from, taken from undoAction.fromId. This is skipped when the card
                        // returns to that same column.
                        RuntimeTableauInfo tab = localUser.UserDesk.Tableaus[undoAction.fromId];
                        if (tab.type == TableauType.Desk && tab.cards.Count > 0 && !localUser.UserDesk.Cards[tab.cards.Last()].IsOpened)
                        {
                            showov = true;

                            TryMakeOpen(tab.cards.Last());
                        }
                    }

                    //открыть 
                    else if (tableauFrom.type == TableauType.Desk && tableauTo.type != TableauType.Selection && tableauFrom.cards.Any() && !localUser.UserDesk.Cards[tableauFrom.cards.Last()].IsOpened)
                    {
                        // A direct Desk move opens the newly exposed card. A move into Selection
                        // does not, so the open waits until the drop.
                        showov = true;

                        TryMakeOpen(tableauFrom.cards.Last());
                    }

                    //обновить состояние объектов отображения
                    foreach (int n in cAll)
                        localUser.UserDesk.CardWasUpdated(localUser.UserDesk.Cards[n]);

                }
                else
                {
                    Log.D("<color=red>[ServerBridge]  + isUser: " + isTrackable + " onNext move result: " + CardsActionResultType.MoveFailed + "</color>");
                    subject.OnNext(new CardsActionResult(CardsActionResultType.MoveFailed));
                }
                // The subject is disposed after a single result on both success and failure paths.
                subject.Dispose();
            }
            else
                Debug.LogError("[ServerBridge] Can't find key " + fromTableau + " in dictionary: localUser.UserDesk.Tableaus. isTrackable:" + isTrackable);

            if (!showov)
                OnDeskUpdated?.Invoke();
        }
        
        /// <summary>
        /// Removes adjacent history pairs where cards went from X to Selection and then straight
        /// back from Selection to X. Example: [Desk3→Sel, Sel→Desk3] are both removed. The loop
        /// walks a snapshot from the end, and removals happen only at higher indexes, so the
        /// snapshot's lower indexes still match the live history.
        /// </summary>
        private void RemoveUnnecessarySteps(ReactiveCollection<CardsActionResult> history)
        {
            List<CardsActionResult> list = history.ToList();
            for (int historyIndexFirst = list.Count - 1; historyIndexFirst > 0; historyIndexFirst--)
            {
                CardsActionResult firstAction = list[historyIndexFirst];
                CardsActionResult secondAction = list[historyIndexFirst - 1];
                // Entries whose fromId is not a tableau key are skipped.
                if (!localUser.UserDesk.Tableaus.ContainsKey(firstAction.fromId))
                    continue;
                TableauType fromTableauType = localUser.UserDesk.Tableaus[firstAction.fromId].type;
                if (firstAction.result == CardsActionResultType.MoveSuccess &&
                    fromTableauType == TableauType.Selection &&
                    firstAction.fromId == secondAction.toId &&
                    firstAction.toId == secondAction.fromId)
                {
                    history.RemoveAt(historyIndexFirst);
                    history.RemoveAt(historyIndexFirst - 1);
                    // The extra decrement skips the partner entry that was just removed.
                    historyIndexFirst--;
                }
            }
        }

        /// <summary>
        /// Moves ids one by one in enumeration order and reassigns OwnerId. pushToBack inserts each
        /// id at index 0, which reverses order. Example: ids [c,b,a] give [a,b,c]. The returned
        /// MoveSuccess records the flag passed in, for Undo.
        /// </summary>
        public CardsActionResult PushCardsFromTo(RuntimeTableauInfo fromT, RuntimeTableauInfo toT,
            IEnumerable<int> cards, Dictionary<int, RuntimeCardInfo> allCards, bool _wasMoveAtThisStock, bool pushToBack = false)
        {
            foreach (int cid in cards)
            {
                fromT.cards.Remove(cid);

                if (pushToBack)
                    toT.cards.Insert(0, cid);
                else
                    toT.cards.Add(cid);

                var card = allCards[cid];
                card.OwnerId = toT.tableauId; // каждый ClassicCard
            }

            var res = new CardsActionResult(CardsActionResultType.MoveSuccess, fromT.tableauId, toT.tableauId, cards.ToArray(), _wasMoveAtThisStock);
            return res;
        }

        /// <summary>
        /// открываем только если она верхняя на своих "кучках"
        /// </summary>
        void TryMakeOpen(int cardId)
        {
            // showov is set when a delayed open of the card beneath a surprise card is scheduled.
            // OnDeskUpdated is then left to that later call.
            bool showov = false;
            RuntimeCardInfo card = localUser.UserDesk.Cards[cardId];
            RuntimeTableauInfo owner = localUser.UserDesk.Tableaus[card.OwnerId];

            // Otherwise, an already open card or one that is not on top only logs an error.
            if (owner.cards.Any() && !card.IsOpened && owner.cards.Last() == cardId)
            {
                card.IsOpened = true;
                var res = new CardsActionResult(CardsActionResultType.OpenSuccess, cardId);

                localUser.User.movesHistory.Add(res);

                localUser.UserDesk.CardWasUpdated(card);

                // Surprise cards give no open score. Other cards score only when
                // WasCardClosedAtStart reports true for them.
                if (!card.IsSurprize)
                {
                    if (localUser.UserDesk.WasCardClosedAtStart(cardId, markAsOpened: true))
                    {
                        StartGamePlayEvent(card.OwnerId, AddScoreEventType.OpenCard);
                    }
                }

                // prevCard is read before the surprise card is removed below, so it is the card
                // directly beneath. After 3.5 seconds it is opened too, so a stack of surprise
                // cards reveals one at a time.
                if (owner.cards.Count > 1 && card.IsSurprize)
                {
                    RuntimeCardInfo prevCard = localUser.UserDesk.Cards[owner.cards[owner.cards.Count - 2]];
                    if (prevCard != null)
                    {
                        showov = true;
                        Observable.ReturnUnit().Delay(TimeSpan.FromSeconds(3.5)).Subscribe(unit =>
                        {
                            TryMakeOpen(prevCard.Id);
                        });
                    }
                }

                //пометить как заблокированную
                if (card.IsSurprize)
                {
                    // A SurpticeCardSuccess entry makes Undo stop at this point. The card leaves
                    // its pile at once, but the tableau view updates only when the delay ends.
                    var blockHistory = new CardsActionResult(CardsActionResultType.SurpticeCardSuccess, card.Id);
                    localUser.User.movesHistory.Add(blockHistory);

                    localUser.UserDesk.Tableaus[owner.tableauId].cards.Remove(card.Id);

                    Observable.ReturnUnit().Delay(TimeSpan.FromSeconds(3.5)).Subscribe(unit =>
                    {
                        localUser.UserDesk.TableauWasUpdated(localUser.UserDesk.Tableaus[owner.tableauId]);
                        localUser.User.movesHistory.Add(blockHistory);

                        // Removing the surprise card can finish the board, so completion is
                        // checked again after the delay.
                        if (localUser.UserDesk.IsCompleted)
                        {
                            if (_matchId != "tutorial_match")
                                TryEndMyGame(WinType.BoardCompleted);
                        }
                    });
                }
            }
            else
            {
                Log.E("CardsActionResultType.UpdateFailed cardId: " + cardId);
            }

            if (!showov)
                OnDeskUpdated?.Invoke();
        }

        public void TryMakeMeStuck()
        {
            // Reports the local user id on the shared stuck stream.
            eventsCore.userStuckStream.OnNext(localUser.User.UserId);
        }

        /// <summary>
        /// The first finisher starts the shared countdown, and the local user is added to
        /// finishedUsers at most once. BoardCompleted declares the local user the winner.
        /// Surrendering declares the opponent. Stuck waits: when the timer ends, the opponent is
        /// added as finished, so the count reaches two and the constructor's score comparison picks
        /// the winner.
        /// </summary>
        public void TryEndMyGame(WinType reason)
        {
            GameEndWaitDuration = TimeSpan.FromSeconds(_featuresService.GetFeature<GameSettingsFeature>().EndGameTimer);
            
            // Looked up before anything is added, so a repeat call does not add the user a second
            // time.
            FinishedUser finishedUser = eventsCore.finishedUsers.FirstOrDefault(a => a.userId == localUser.User.UserId);
            // The empty check must come before the local user is added below, or the countdown
            // would never start.
            if (!eventsCore.finishedUsers.Any())
            {
                eventsCore.finishTimeStream.OnNext(DateTime.UtcNow + GameEndWaitDuration);
                eventsCore.userStartFinishTimerStream.OnNext(localUser.User.UserId);
            }

            if (finishedUser == null)
            {
                // Local DateTime ticks. These values are compared in the constructor's tie break.
                eventsCore.finishedUsers.Add(new FinishedUser { userId = localUser.User.UserId, finishTime = DateTime.Now.Ticks });
            }

            switch (reason)
            {
                case WinType.BoardCompleted:
                    eventsCore.winnerStream.OnNext(localUser.User.UserId);
                    break;
                case WinType.Stuck:
                {
                    if (eventsCore.finishedUsers.Count == 1)
                    {
                        // Runs only when the local user is the sole finisher. The timer ignores
                        // time scale, so slowing or pausing game time does not stretch the wait.
                        var timeout = Observable.Timer(GameEndWaitDuration, Scheduler.MainThreadIgnoreTimeScale).Subscribe(_ =>
                            {
                                eventsCore.finishedUsers.Add(new FinishedUser { userId = localUser.User.OpponentId, finishTime = DateTime.Now.Ticks});
                            });

                        // Cancels the timeout if the opponent finishes first and the count reaches
                        // two.
                        eventsCore.finishedUsers.ObserveCountChanged().Where(c => c >= 2).First().Subscribe(c => timeout.Dispose());
                    }

                    break;
                }
                case WinType.Surrendering:
                {
                    eventsCore.winnerStream.OnNext(localUser.User.OpponentId);
                    break;
                }
                default:
                    // Throws only after finishedUsers and the countdown have already been updated.
                    throw new ArgumentOutOfRangeException(nameof(reason), reason, null);
            }
        }

        #endregion

        #region public

        /// <summary>
        /// Walks history from newest to oldest. It returns false if it meets a booster entry, or a
        /// move into a Foundation outside tutorial_match, before finding a move from a source other
        /// than Selection or Starter. Finding such a move returns true. An empty history returns
        /// true.
        /// </summary>
        public bool CanUseUndoOnNextMove()
        {
            var actionsForHandle = new List<CardsActionResult>();

            for (int i = localUser.User.movesHistory.Count - 1; i >= 0; i--)
            {
                if(localUser.User.movesHistory[i].result == CardsActionResultType.BoosterApplySuccess)
                    return false;

                actionsForHandle.Add(localUser.User.movesHistory[i]);

                if (localUser.User.movesHistory[i].result == CardsActionResultType.MoveSuccess)
                {
                    // MoveSuccess entries carry tableau keys in fromId and toId. Other keys would
                    // throw here.
                    TableauType fromTableauType = localUser.UserDesk.Tableaus[localUser.User.movesHistory[i].fromId].type;
                    TableauType toTableauType = localUser.UserDesk.Tableaus[localUser.User.movesHistory[i].toId].type;

                    if (toTableauType == TableauType.Foundation && _matchId != "tutorial_match")
                    {
                        actionsForHandle.Clear();
                        return false;
                    }

                    switch (fromTableauType)
                    {
                        case TableauType.Selection:
                            continue;
                        case TableauType.Starter:
                            continue;
                        default:
                            return true;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Work is deferred by one frame, so the caller can subscribe to the returned subject
        /// before its single result arrives. The subject is disposed after that result, including
        /// on failure.
        /// </summary>
        public IObservable<CardsActionResult> MakeBooster(BoosterType boosterType, int tableauId)
        {
            var subject = new Subject<CardsActionResult>();

            (Observable.TimerFrame(1)).Subscribe(_ =>
            {
                switch (boosterType)
                {
                    // Использование джокера
                    // Алгоритм:
                    // 1. Получаем закрытую карту для замены из указанного тейблоу
                    // 2. Выставление нужных полей у заменяемой карты
                    // 3. Перенос карты в сброс
                    // 4. Обновление обоих tableaus

                    case BoosterType.Joker:
                        // Picks the last face-down card that is not a surprise card. If none
                        // exists, it picks the last face-down card of any kind. Surprise cards are
                        // removed without going to Waste. Every successful joker scores OpenCard.
                        Debug.Log($"Try to use joker on tableau with id = {tableauId}");
                        RuntimeTableauInfo tableau = localUser.UserDesk.Tableaus[tableauId];

                        List<RuntimeCardInfo> listCards = tableau.cards.Select(c => localUser.UserDesk.Cards[c]).ToList();

                        RuntimeCardInfo jokerCard = listCards.FindLast(c => !c.IsOpened && !c.IsSurprize);

                        if (jokerCard == null)
                        {
                            jokerCard = tableau.cards.Select(c => localUser.UserDesk.Cards[c]).LastOrDefault(c => !c.IsOpened);
                        }

                        if (jokerCard != null)
                        {
                            // обрабатываем карту для перемещения
                            tableau.cards.Remove(jokerCard.Id);

                            // если не сюрприз то добавляем карту в сброс
                            RuntimeTableauInfo freeTableau = localUser.UserDesk.Tableaus.FirstOrDefault(tt => tt.Value.type == TableauType.Waste).Value;
                            // A Waste tableau must exist. Without one, the default pair's Value is
                            // null.
                            if(!jokerCard.IsSurprize)
                                freeTableau.cards.Add(jokerCard.Id);
                            jokerCard.OwnerId = freeTableau.tableauId;
                            jokerCard.IsOpened = true;

                            // обновляем инфу в ui об изменениях у всех задействованных TableauInfo
                            localUser.UserDesk.TableauWasUpdated(tableau, ETableauUpdate.ByJoker);
                            if(!jokerCard.IsSurprize)
                                localUser.UserDesk.TableauWasUpdated(freeTableau, ETableauUpdate.ByJoker);
                            localUser.UserDesk.CardWasUpdated(jokerCard, ECardUpdate.ByJoker);

                            // This entry blocks later Undo and CanUseUndoOnNextMove from going
                            // past it.
                            var result = new CardsActionResult(CardsActionResultType.BoosterApplySuccess, jokerCard.Id);
                            localUser.User.movesHistory.Add(result);
                            subject.OnNext(result);
                            OnDeskUpdated?.Invoke();

                            StartGamePlayEvent(tableau.tableauId, AddScoreEventType.OpenCard);
                        }
                        else
                        {
                            subject.OnNext(new CardsActionResult(CardsActionResultType.MoveFailed));
                            OnDeskUpdated?.Invoke();
                        }
                        break;

                    // Использование "назад"
                    // Алгоритм:
                    // 1. Получаем последние сделанные пользователем действия
                    // 1.1. Определяем нужные действия
                    // 1.2. Сохраняем нужное количество ходов
                    // 2. Лепим доску назад ход за ходом

                    case BoosterType.Undo:
                        // Collects entries from the newest back to and including the latest move
                        // whose source is not Selection or Starter. Example: [Desk3→Sel,
                        // Sel→Desk5, Open c] gives [Open c, Sel→Desk5, Desk3→Sel], newest first.
                        // Booster or surprise entries, an open right after a surprise entry, or a
                        // Foundation move make the whole undo fail.
                        List<CardsActionResult> reverseHistory = localUser.User.movesHistory.ToList();

                        var movesForCancel = new List<CardsActionResult>();
                        bool undoFailed = false;

                        for (int i = reverseHistory.Count - 1; i >= 0; i--)
                        {
                            CardsActionResult action = reverseHistory[i];

                            if (action.result == CardsActionResultType.BoosterApplySuccess || action.result == CardsActionResultType.SurpticeCardSuccess)
                            {
                                subject.OnNext(new CardsActionResult(CardsActionResultType.BossterApplyFailed));
                                undoFailed = true;
                                break;
                            }

                            // The open that follows a surprise removal cannot be undone.
                            if (i - 1 >= 0 && reverseHistory[i-1].result == CardsActionResultType.SurpticeCardSuccess && action.result == CardsActionResultType.OpenSuccess)
                            {
                                subject.OnNext(new CardsActionResult(CardsActionResultType.BossterApplyFailed));
                                undoFailed = true;
                                break;
                            }

                            movesForCancel.Add(action);

                            if (action.result == CardsActionResultType.MoveSuccess)
                            {
                                TableauType fromTableauType = localUser.UserDesk.Tableaus[action.fromId].type;
                                TableauType toTableauType = localUser.UserDesk.Tableaus[action.toId].type;

                                if (toTableauType == TableauType.Foundation && _matchId != "tutorial_match")
                                {
                                    movesForCancel.Clear();
                                    subject.OnNext(new CardsActionResult(CardsActionResultType.BossterApplyFailed));
                                    undoFailed = true;
                                    break;
                                }

                                if (fromTableauType == TableauType.Selection || fromTableauType == TableauType.Starter)
                                    continue;

                                break;
                            }
                        }

                        if (undoFailed)
                            break;

                        // Number of trailing history entries to drop once the cancels are applied.
                        int countCancels = movesForCancel.Count;

                        //выполняем cancel всех ходов в обратном порядке
                        foreach (var cancelAction in movesForCancel)
                        {
                            // movesForCancel is ordered newest first, so each step reverses the
                            // state left by the step after it.
                            switch (cancelAction.result)
                            {
                                case CardsActionResultType.MoveSuccess:
                                    // Moves cards back from destination to source. Undoing Waste
                                    // to Stock inserts at the front of the waste, which restores
                                    // the original order.
                                    var ttTo = localUser.UserDesk.Tableaus[cancelAction.toId];
                                    var ttFrom = localUser.UserDesk.Tableaus[cancelAction.fromId];

                                    // Restores the stuck flags from the snapshot stored with that
                                    // move.
                                    _wasMoveAtThisStock = cancelAction.wasMoveInThisStock;
                                    _isMoveAtThisStock = _wasMoveAtThisStock;

                                    //из cancel
                                    PushCardsFromTo(ttTo, ttFrom, cancelAction.actionCardIds, LocalUser.Desk.Cards, _wasMoveAtThisStock, ttTo.type == TableauType.Stock && ttFrom.type == TableauType.Waste);
                                    break;
                                // Opens are undone by closing the cards again, and closes by
                                // opening them.
                                case CardsActionResultType.OpenSuccess:
                                    foreach (int fromCid in cancelAction.actionCardIds)
                                        localUser.UserDesk.Cards[fromCid].IsOpened = false;
                                    break;
                                case CardsActionResultType.CloseSuccess:
                                    foreach (int fromCid in cancelAction.actionCardIds)
                                        localUser.UserDesk.Cards[fromCid].IsOpened = true;
                                    break;
                            }
                        }
                        // The collected entries were a contiguous run at the end of history, so
                        // removing that many from the end removes exactly them.
                        for (int i = 0; i < countCancels; i++)
                        {
                            if (localUser.User.movesHistory.Any())
                                localUser.User.movesHistory.RemoveAt(localUser.User.movesHistory.Count - 1);
                        }



                        //обновить карты
                        foreach (int ccid in movesForCancel.SelectMany(r => r.actionCardIds).Distinct())
                        {
                            localUser.UserDesk.CardWasUpdated(localUser.UserDesk.Cards[ccid]);
                        }
                        //обновить колоды
                        foreach (int actionTtid in movesForCancel.Where(r => r.result == CardsActionResultType.MoveSuccess)
                            .SelectMany(r => new int[] { r.toId, r.fromId }).Distinct())
                        {
                            localUser.UserDesk.TableauWasUpdated(localUser.UserDesk.Tableaus[actionTtid]);
                        }

                        // The success result is not added to history, so another undo can follow.
                        subject.OnNext(new CardsActionResult(CardsActionResultType.BoosterApplySuccess));
                        break;

                    default:
                        // Only the joker and undo boosters are handled. Any other type fails and
                        // is disposed below.
                        subject.OnNext(new CardsActionResult(CardsActionResultType.MoveFailed));
                        Log.E("Backend emulation: booster {0} not supported at backend", boosterType);
                        break;
                }

                subject.Dispose();
            });

            return subject;
        }

        /// <summary>
        /// True when the newest entry moved out of Selection and the entry before it moved out of
        /// Waste, which are the two halves of a Waste drag. Needs at least two entries, and the
        /// newest fromId must be a tableau key.
        /// </summary>
        private bool IsPreviousMoveFromWaste()
        {
            var history = localUser.User.movesHistory;
            if (history.Count < 2 || localUser.UserDesk.Tableaus[history[history.Count - 1].fromId].type != TableauType.Selection)
                return false;
            RuntimeTableauInfo prev;
            return localUser.UserDesk.Tableaus.TryGetValue(history[history.Count - 2].fromId, out prev) && prev.type == TableauType.Waste;
        }

        /// <summary>
        /// Each event adds a score or XP bonus to the desk. When the bridge is trackable, the same
        /// amount is reported first, so the reported scores are the values from before the bonus.
        /// </summary>
        private void StartGamePlayEvent(int activatorTableauId, AddScoreEventType eventType)
        {
            switch (eventType)
            {
                case AddScoreEventType.OpenCard:
                    if (isTrackable)
                        _skReportingService.Gameplay_GainScore(_matchId, localUser.Rules.ScoreForOpenCard, localUser.UserDesk.ScoreObserver.Value, localUser.User.OpponentFoundations.ScoreObserver.Value);
                    localUser.UserDesk.AddScoreBonus(new AddBonusData(activatorTableauId, localUser.Rules.ScoreForOpenCard));
                    break;

                case AddScoreEventType.MoveFromWaste:
                    if (isTrackable)
                        _skReportingService.Gameplay_GainScore(_matchId, localUser.Rules.ScoreForMoveFromWaste, localUser.UserDesk.ScoreObserver.Value, localUser.User.OpponentFoundations.ScoreObserver.Value);
                    localUser.UserDesk.AddScoreBonus(new AddBonusData(activatorTableauId, localUser.Rules.ScoreForMoveFromWaste));
                    break;

                // Example: WinningXp 100 with multiplier 1.5 gives 150 XP.
                case AddScoreEventType.WinGame:
                    if (isTrackable)
                        _skReportingService.Gameplay_GainXP(_matchId, _location.WinningXp * _xpMultiplayer, localUser.UserDesk.ScoreObserver.Value, localUser.User.OpponentFoundations.ScoreObserver.Value);
                    localUser.UserDesk.AddXpBonus(new AddBonusData(activatorTableauId,  (_location.WinningXp * _xpMultiplayer)));
                    break;

                case AddScoreEventType.MoveToFoundationSecond:
                    if (isTrackable)
                        _skReportingService.Gameplay_GainScore(_matchId, localUser.Rules.ScoreForCardInFoundationAsSecond, localUser.UserDesk.ScoreObserver.Value, localUser.User.OpponentFoundations.ScoreObserver.Value);
                    localUser.UserDesk.AddScoreBonus(new AddBonusData(activatorTableauId, localUser.Rules.ScoreForCardInFoundationAsSecond));
                    // The move just made, or the move before it when the drag was split through
                    // Selection, decides whether the Waste XP rate applies.
                    bool isWaste = localUser.UserDesk.Tableaus[localUser.User.movesHistory.Last().fromId].type
                        == TableauType.Waste
                        || IsPreviousMoveFromWaste();
                    // Relies on TryMakeMove having appended the foundation move before calling
                    // here, so the last history entry is that move.
                    if (isTrackable)
                        _skReportingService.Gameplay_GainXP(_matchId, (isWaste ? _location.SendingToFoundationFromWasteXp : _location.SendingToFoundationFromTableauXp) * _xpMultiplayer, localUser.UserDesk.ScoreObserver.Value, localUser.User.OpponentFoundations.ScoreObserver.Value);
                    localUser.UserDesk.AddXpBonus(new AddBonusData(activatorTableauId, (isWaste ? _location.SendingToFoundationFromWasteXp : _location.SendingToFoundationFromTableauXp) * _xpMultiplayer));
                    break;

                case AddScoreEventType.MoveToFoundationFirst:
                    if (isTrackable)
                        _skReportingService.Gameplay_GainScore(_matchId, localUser.Rules.ScoreForCardInFoundationAsFisrt, localUser.UserDesk.ScoreObserver.Value, localUser.User.OpponentFoundations.ScoreObserver.Value);
                    localUser.UserDesk.AddScoreBonus(new AddBonusData(activatorTableauId, localUser.Rules.ScoreForCardInFoundationAsFisrt));
                    // Adds SendingToFoundationBeforeOpponentXp on top of the source rate before
                    // multiplying. Example: tableau rate 10 plus 5, times 2, gives 30 XP.
                    bool isWaste2 = localUser.UserDesk.Tableaus[localUser.User.movesHistory.Last().fromId].type
                        == TableauType.Waste
                        || IsPreviousMoveFromWaste();
                    if (isTrackable)
                        _skReportingService.Gameplay_GainXP(_matchId, ((isWaste2 ? _location.SendingToFoundationFromWasteXp : _location.SendingToFoundationFromTableauXp) + _location.SendingToFoundationBeforeOpponentXp) * _xpMultiplayer, localUser.UserDesk.ScoreObserver.Value, localUser.User.OpponentFoundations.ScoreObserver.Value);
                    localUser.UserDesk.AddXpBonus(new AddBonusData(activatorTableauId, ((isWaste2 ? _location.SendingToFoundationFromWasteXp : _location.SendingToFoundationFromTableauXp) + _location.SendingToFoundationBeforeOpponentXp) * _xpMultiplayer));
                    break;
            }
        }

        #endregion
    }
}
