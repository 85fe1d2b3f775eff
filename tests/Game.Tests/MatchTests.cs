// Matches from the lobby (an opponent found, played to the end, surprise cards, the result, leaving), through
// the scenes the start builds, by taps; then the rules they rest on (moves, stuck, score and XP, the finish timer).
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Platform;
using Controller;
using Core;
using GameServer;
using Model;
using Newtonsoft.Json;
using System.Text.Json.Nodes;
using UniRx;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using View;
using Xunit;

namespace Game.Tests
{
    public class MatchTests
    {
        // ---------- the jobs, through the scenes the start builds, by taps ----------

        // Find an opponent.
        [Fact]
        public void PlayOnALocationShowsItsTermsThenSeatsABotAndDealsBothDesks()
        {
            using var run = InLobby();
            run.Tap("PlayLocation");
            Assert.True(run.RunUntil(() => run.IsShown("playBtn")), run.Screen);
            Assert.Equal(("Park", "180"), (Labels("locationName").Single(), Labels("prize").Single()));
            Assert.Equal(new[] { "PRICE", "100" }, run.Texts("playBtn"));

            run.Tap("playBtn");
            var match = run.Find<CoreContext>().Core.GetModel<MultiplayerModel>();
            Assert.True(run.RunUntil(() => match.MyUser != null, 600), run.Screen);
            var (found, botMoves) = (Time.time, new List<float>());
            match.MyUser.OpponentFoundations.CardUpdateObserver.Subscribe(_ => botMoves.Add(Time.time - found));
            string opponent = null;
            Assert.True(run.RunUntil(() => (opponent ??= Labels("userName").FirstOrDefault(Bots.Contains)) != null, 600), run.Screen);
            InMatch(run);
            Assert.Equal(new[] { "Guest 1", opponent }, Labels("userNameText"));
            var me = match.MyUser;                                                  // the server's deal: 52 cards, 1 to 7 a column, 24 in the stock
            Assert.Equal(52, me.Desk.Cards.Values.Select(c => (c.Suit, c.Rank)).Distinct().Count());
            Assert.Equal(Enumerable.Range(1, 7).Append(24), Pile(me, TableauType.Desk).Concat(Pile(me, TableauType.Stock)).Select(t => t.cards.Count));
            Assert.Equal(52, Cards().Count(c => c.GetComponentInParent<UsersPanelView>() == null));   // the bot may already have a card up
            Assert.Equal(4, me.OpponentFoundations.Foundations.Count);
            Assert.Equal(900m, OnServer(u => u.Wallet["coins"]));                  // the entrance fee
            Assert.True(run.RunUntil(() => botMoves.Any(), 16 * 30));
            Assert.InRange(botMoves[0], 4.9f, 5.5f);                               // the bot waits 5 s
        }

        // Play a match to its end.
        [Fact]
        public void TapsMoveCardsAndDealTheStockAndAStuckPlayersMatchEndsAfterTheFinishTimer()
        {
            using var run = InLobby();
            var match = Play(run, Deal());
            var me = match.MyUser;

            TapCard(run, "Spades,Ace");                                                // to the foundation
            TapCard(run, "Spades,Two");
            Assert.Equal(2, Pile(me, TableauType.Foundation).Sum(t => t.cards.Count));
            TapCard(run, "Hearts,Six");                                                // onto the black 7
            Assert.True(run.RunUntil(() => me.Desk.Tableaus[Pile(me, TableauType.Desk, 2)].cards.Count(c => me.Desk.Cards[c].IsOpened) == 2, 90));
            TapCard(run, "Hearts,King");                                               // onto the emptied first pile: its effect plays
            Assert.True(run.RunUntil(() => run.Find<KingEffectView>() != null, 90), run.Screen);
            Assert.Equal((CardSuits.Hearts, CardRanks.King), Top(me, Pile(me, TableauType.Desk, 0)));
            Assert.True(run.RunUntil(() => run.Find<KingEffectView>() == null, 90));   // and ends
            Assert.Empty(run.Exceptions);
            TapIn<StockTableauView>(run);
            Assert.Single(me.Desk.Tableaus[Pile(me, TableauType.Waste, 0)].cards);

            run.Tap("EndGameButton");                                                  // I am stuck
            Assert.True(run.RunUntil(() => GameServerApp.FinishedMatches.Count == 1, 81 * 30), run.Screen);
            var sent = GameServerApp.FinishedMatches[0];
            bool iWon = me.Desk.ScoreObserver.Value > me.OpponentFoundations.ScoreObserver.Value;
            Assert.Equal((iWon ? me.UserId : me.OpponentId, match.CurrentMatchId), ((string)sent["WinnerId"], (string)sent["MatchId"]));
            Assert.Equal((5, 0), ((int)sent["StepsCount"], (int)sent["BombsCount"]));                   // four moves and a deal
            Assert.True((long)sent["Xp"] >= 8);                                        // two cards home from the desk
        }

        // A card dragged onto a pile goes through the selection; the empty stock, tapped, takes the waste back.
        [Fact]
        public void ADraggedCardMovesThroughTheSelectionAndTheEmptyStockRecyclesTheWaste()
        {
            using var run = InLobby();
            var me = Play(run, Deal()).MyUser;
            var piles = new List<TableauType>();
            me.Desk.TableauUpdateObserver.Subscribe(c => piles.Add(c.runtimeTableauInfo.type));

            DragCard(run, "Hearts,Six", "Clubs,Seven");                                // onto the black 7
            Assert.True(run.RunUntil(() => Top(me, Pile(me, TableauType.Desk, 2)) == (CardSuits.Hearts, CardRanks.Six), 90), run.Screen);
            Assert.Contains(TableauType.Selection, piles);
            Assert.Empty(me.Desk.Tableaus[Pile(me, TableauType.Selection, 0)].cards);

            int stock = Pile(me, TableauType.Stock, 0), waste = Pile(me, TableauType.Waste, 0);
            for (int i = 0; i < 24; i++)
                TapIn<StockTableauView>(run, 5);
            Assert.Equal((0, 24), (me.Desk.Tableaus[stock].cards.Count, me.Desk.Tableaus[waste].cards.Count));
            TapIn<StockTableauView>(run);                                              // the empty stock
            Assert.Equal((24, 0), (me.Desk.Tableaus[stock].cards.Count, me.Desk.Tableaus[waste].cards.Count));
            Assert.Equal((CardSuits.Spades, CardRanks.Queen), Top(me, stock));        // in its first order again
        }

        // A surprise card opened pays its coins.
        [Fact]
        public void AnOpenedSurpriseCardCollectsItsCoins()
        {
            using var run = InLobby(data: park =>
            {
                park["SurpriseCardAmount"] = new JsonArray(1, 2);                     // one card, at the bottom of a column
                park["SurpriseCardLocationOnTableau"] = new JsonArray(1, 1);
                (park["SurpriseCardProbability"], park["SurpriseCardRewardCoinsProbability"], park["SurpriseCardRewardBoostersProbability"]) = (100, 1, 0);
                park["SurpriseCardRewardCoins"] = new JsonArray(50, 51);
            });
            var match = Play(run, OneCardAColumn());
            Assert.Single(Cards(), c => c.name.Contains("Surprise"));
            foreach (var card in new[] { "Spades,Ace", "Hearts,Ace", "Diamonds,Ace", "Clubs,Ace", "Spades,Two", "Hearts,Two", "Diamonds,Two" })
                TapCard(run, card);                                                    // every column emptied: the surprise turns up
            Assert.Contains("x50", Labels("_prizeText"));
            Assert.True(run.RunUntil(() => OnServer(u => u.Wallet["coins"]) == 950m, 300), run.Screen);
        }

        // The result screen (the bot, on the same all-but-done board, finishes it first, with its move at 5 s).
        [Fact]
        public void TheResultScreenShowsTheWinnerNamesPrizeAndRewardProgressThenTheLobbyShowsTheNewBalance()
        {
            using var run = InLobby(u => u.Xp = 99);
            SlowBot();
            var match = Play(run, AllButOneCardHome());
            Assert.True(run.RunUntil(() => run.IsShown("playAgainBtn"), 600), run.Screen);
            run.Run(300);
            Assert.Equal(match.MyUser.OpponentId, (string)GameServerApp.FinishedMatches.Single()["WinnerId"]);
            Assert.Equal(new[] { "You", Labels("userNameText").Last() }.OrderBy(n => n), Labels("nameOfUser").OrderBy(n => n));
            Assert.Equal("+0", run.Text("_pointsReached"));                            // the Park's reward progress: none to lose
            Assert.Equal("0", Labels("prize").Last());

            run.Tap("closeButton");                                                    // back to the lobby
            Assert.True(run.RunUntil(() => run.IsShown("PlayLocation"), 600), run.Screen);
            var coins = OnServer(u => u.Wallet["coins"]);
            Assert.True(run.RunUntil(() => run.Text("walletText") == coins.ToString("N0"), 300), run.Screen);
        }

        // A win that completes the Park's reward and crosses a level: the ring unlocked, the level-up bonuses, then play again.
        [Fact]
        public void AWinShowsTheUnlockedRingAndTheLevelUpBonusesThenPlayAgainSeeksAnotherMatch()
        {
            AppsFlyer.Calls.Clear();
            using var run = InLobby(u => { u.Xp = 99; u.LocationRewardProgress["loc_1"] = 2; });   // a win short of the ring and XP short of level 2
            SlowBot();
            var match = Play(run, AllButTopSpadesHome(2));                            // the bot's second move comes a minute later
            TapCard(run, "Spades,Queen");
            TapCard(run, "Spades,King");
            Assert.True(run.RunUntil(() => run.IsShown("_claimButton"), 900), run.Screen);
            Assert.Equal(match.MyUser.UserId, (string)GameServerApp.FinishedMatches.Single()["WinnerId"]);
            run.Run(30);
            run.Tap("_claimButton");                                                   // the ring claimed, the level-up widget opens
            Assert.True(run.RunUntil(() => run.IsShown("_safeCrackButton"), 900), run.Screen);
            Assert.Equal("2", run.Text("_levelValueText"));
            var levelUp = AppsFlyer.Calls.Single(c => c.Method == "trackRichEvent");
            Assert.Equal("af_levelup2", levelUp.Args[0]);
            Assert.Equal("2", ((Dictionary<string, string>)levelUp.Args[1])["af_newlevel"]);
            run.Run(90);
            run.Tap("_safeCrackButton");
            Assert.True(run.RunUntil(() => run.IsShown("_collectButton"), 900), run.Screen);
            Assert.Equal(("1 / 1", "Coins", "X 300"), (run.Text("_counterLabel"), run.Text("_nameLabel"), run.Text("_itemAmountLabel")));
            run.Run(30);
            run.Tap("_collectButton");
            Assert.True(run.RunUntil(() => run.IsShown("closeButton") && !run.IsShown("_safeCrackButton"), 150), run.Screen);
            Assert.Equal(1380m, OnServer(u => u.Wallet["coins"]));                    // 1000 - 100 fee + 180 prize + 300 level bonus

            run.Tap("playAgainBtn");
            Assert.True(run.RunUntil(() => OnServer(u => u.Wallet["coins"]) == 1280m, 600), run.Screen);   // a new match, its fee paid
        }

        // Leave a match: the finish sent with the bot the winner; the loss lowers the Park's progress.
        [Fact]
        public void TheLobbyButtonAsksToQuitAndConfirmingSurrendersToTheBot()
        {
            using var run = InLobby(u => { u.Wallet["coins"] = 100; u.LocationRewardProgress["loc_1"] = 1; });   // just the fee; a win on the Park
            var match = Play(run, Deal());
            run.Tap("GamePlayWindow/lobbyButton");
            Assert.Equal(("Do you want to quit?", "Current progress will be lost!"), (run.Text("titleText").Replace("\n", " "), run.Text("messageText")));
            run.Tap("YES");
            Assert.True(run.RunUntil(() => GameServerApp.FinishedMatches.Count == 1, 300), run.Screen);
            Assert.Equal(match.MyUser.OpponentId, (string)GameServerApp.FinishedMatches[0]["WinnerId"]);
            Assert.True(run.RunUntil(() => run.IsShown("playAgainBtn"), 600), run.Screen);
            Assert.Contains("You", Labels("nameOfUser"));
            Assert.True(run.RunUntil(() => run.Find("playAgainBtn").GetComponent<Button>().interactable, 600));
            run.Run(90);
            Assert.Equal(("-1", 0f), (run.Text("_pointsReached"), run.Find("_rewardProgress").GetComponent<Image>().fillAmount));   // the loss takes the win back
            Assert.Equal(0, OnServer(u => u.LocationRewardProgress["loc_1"]));
            run.Tap("playAgainBtn");                                                   // no coins left for another fee: the store
            Assert.True(run.RunUntil(() => run.IsShown("StoreItem0"), 300), run.Screen);
        }

        // ---------- the rules the jobs rest on, in a match started from the lobby (a bot moving once, at 5 s) ----------

        // Moves follow the rules (a first card home: 20 and its XP, the waste's XP when dragged from there); a full pass through the stock without a move is stuck.
        [Fact]
        public void MovesFollowTheRulesAndAPassThroughTheStockWithoutOneIsStuck()
        {
            using var run = InLobby();
            SlowBot(600);
            var deal = Deal();
            Top(deal, -1, 1, CardSuits.Diamonds, CardRanks.Ace);                     // under the Q♠ in the stock
            var match = Play(run, deal);
            var me = match.MyUser;
            int Desk(int column) => Pile(me, TableauType.Desk, column);
            int home = Pile(me, TableauType.Foundation, 0);
            float xp = 0;
            me.Desk.XpUpdatingStream.Subscribe(b => xp += b.addAmount);

            Assert.Equal(CardsActionResultType.MoveFailed, Move(run, me, Desk(3), 1, Desk(4)));    // red 6 on red 7
            Assert.Equal(CardsActionResultType.MoveFailed, Move(run, me, Desk(1), 1, home));       // 2 on an empty foundation
            Assert.Equal(CardsActionResultType.MoveSuccess, Move(run, me, Desk(0), 1, home));      // ace, the first home: 20, XP 3 + 2
            Assert.Equal((20f, 5f), (me.Desk.ScoreObserver.Value, xp));
            Assert.Equal(CardsActionResultType.MoveSuccess, Move(run, me, Desk(1), 1, home));      // 2 on its ace
            Assert.Equal(CardsActionResultType.MoveFailed, Move(run, me, Desk(6), 1, Desk(0)));    // 6 on an empty pile
            Assert.Equal(CardsActionResultType.MoveSuccess, Move(run, me, Desk(5), 1, Desk(0)));   // king on an empty pile
            Assert.Equal(CardsActionResultType.MoveSuccess, Move(run, me, Desk(3), 1, Desk(2)));   // red 6 on black 7
            Assert.True(me.Desk.Cards[me.Desk.Tableaus[Desk(3)].cards.Last()].IsOpened);           // the card below turns up
            int stock = Pile(me, TableauType.Stock, 0), waste = Pile(me, TableauType.Waste, 0), selection = Pile(me, TableauType.Selection, 0);
            Move(run, me, stock, 1, waste);
            Move(run, me, stock, 1, waste);                                            // the A♦, dragged home through the selection:
            xp = 0;                                                                    // XP 2 from the waste + 2
            Move(run, me, waste, 1, selection);
            Assert.Equal(CardsActionResultType.MoveSuccess, Move(run, me, selection, 1, Pile(me, TableauType.Foundation, 1)));
            Assert.Equal(4f, xp);

            PassThroughStock(run, me);                                                  // the moves above were in this pass
            Assert.Null(match.UserStuckObserver.Value);
            PassThroughStock(run, me);                                                  // a pass with no move
            Assert.Equal(me.UserId, match.UserStuckObserver.Value);
        }

        // Score and XP follow the scores feature and the location; the finish timer ends the match: on equal
        // scores the earlier finisher wins, else the higher score, though it finished later.
        [Fact]
        public void ScoreXpAndTheFinishTimerFollowTheFeaturesAndTheFinishers()
        {
            using var run = InLobby();
            SlowBot(600);
            var deal = Deal();
            Top(deal, 3, 0, CardSuits.Hearts, CardRanks.Ace);                         // the A♥ on the 6♥: the bot's best move
            var match = Play(run, deal);
            var me = match.MyUser;
            int stock = Pile(me, TableauType.Stock, 0), waste = Pile(me, TableauType.Waste, 0);
            float xp = 0;
            me.Desk.XpUpdatingStream.Subscribe(b => xp += b.addAmount);
            int Desk(int column) => Pile(me, TableauType.Desk, column);
            Assert.True(run.RunUntil(() => me.OpponentFoundations.ScoreObserver.Value == 25, 300), run.Screen);   // its A♥ home first: 20, the 6♥ turned: 5
            Move(run, me, Desk(3), 1, Pile(me, TableauType.Foundation, 0));           // the same card second: 10, XP 3; the 6♥ turned: 5
            Assert.Equal((15f, 3f), (me.Desk.ScoreObserver.Value, xp));
            Move(run, me, Desk(3), 1, Desk(2));                                        // 6♥ onto 7♣: a card turned
            Move(run, me, stock, 1, waste);                                            // Q♠ dealt, then onto K♥: 5
            Move(run, me, waste, 1, Desk(5));
            Assert.Equal(25f, me.Desk.ScoreObserver.Value);

            var timerStarts = new List<string>();
            match.UserStartFinishTimerObserver.Subscribe(timerStarts.Add);
            run.Tap("EndGameButton");                                                  // equal scores, I finish first
            Assert.Equal(new[] { me.UserId }, timerStarts);
            run.Run(79 * 30);
            Assert.Null(match.WinnerObserver.Value);
            run.Run(2 * 30);
            Assert.Equal(me.UserId, match.WinnerObserver.Value);
            Assert.Equal(53f, xp);                                                     // a win: the location's 50 XP

            run.Run(300);
            run.Tap("closeButton");                                                    // back to the lobby, and another match
            me = Play(run, deal).MyUser;
            Assert.True(run.RunUntil(() => me.OpponentFoundations.ScoreObserver.Value == 25, 300), run.Screen);
            run.Tap("EndGameButton");                                                  // 0 to 25: the bot wins, though later
            Assert.True(run.RunUntil(() => match.WinnerObserver.Value != null, 81 * 30));
            Assert.Equal(me.OpponentId, match.WinnerObserver.Value);
        }

        // ---------- helpers ----------

        // The Park's bot a normal one (no idle speed-up) playing its best move at 5 s, then one a delay (s) after the other.
        static void SlowBot(int delay = 60) => GameServerApp.EditData(d =>
        {
            d.Match["Rules"]["loc_1"]["BotStrength"] = 1;
            foreach (var rule in d.Match["Rules"]["loc_1"]["AiRule"]["Settings"].AsArray())
                if ((string)rule["Key"] is var key && (key == "ai_makeMove" || key == "ai_random" || key.StartsWith("ai_stepDelay")))
                    rule["Value"] = key == "ai_makeMove" ? 1 : key == "ai_random" ? 0 : delay;
        });

        static readonly string[] Bots = { "Anna", "Boris", "Chen", "Dina" };

        // A guest who has done the first run's tutorial (as the server keeps it), in the lobby of the next start;
        // edit changes the account (and data the Park) on the server before that start; no surprise cards unless data sets them;
        // run: one already started (e.g. its launch type chosen) instead of a new one.
        internal static GameRun InLobby(Action<User> edit = null, Action<JsonObject> data = null, GameRun run = null)
        {
            run ??= new GameRun();
            run.Tap("GuestButton");
            Assert.True(run.RunUntil(() => run.IsShown("PlayLocation"), 900), run.Screen);
            GameServerApp.EditUsers(u => { u.Custom["completedTutorialStep"] = "welcomebonustutorial"; edit?.Invoke(u); });
            GameServerApp.EditData(d => { var park = d.Location("loc_1"); park["SurpriseCardProbability"] = 0; data?.Invoke(park); });
            run.Start();
            Assert.True(run.RunUntil(() => run.IsShown("GuestButton") || run.IsShown("PlayLocation"), 900), run.Screen);
            if (run.IsShown("GuestButton")) run.Tap("GuestButton");
            Assert.True(run.RunUntil(() => run.Find<PlatformMain>().IsLoaderDestroyed.Value && run.IsShown("PlayLocation"), 900), run.Screen);
            return run;
        }

        // Taps PLAY on the Park and Play in the matching window, with the layout the server answers.
        internal static MultiplayerModel Play(GameRun run, StartDeskInfo layout)
        {
            GameServerApp.NextLayout = JsonConvert.SerializeObject(layout);
            run.Tap("PlayLocation");
            run.Tap("playBtn");
            return InMatch(run);
        }

        // The game screen open with the desk dealt.
        static MultiplayerModel InMatch(GameRun run)
        {
            Assert.True(run.RunUntil(() => run.IsShown("EndGameButton") && Cards().Any(), 900), run.Screen);
            run.Run(60);
            return run.Find<CoreContext>().Core.GetModel<MultiplayerModel>();
        }

        static IEnumerable<CardView> Cards() => UnityEngine.Object.FindObjectsOfType<CardView>();

        internal static void TapCard(GameRun run, string card)
        {
            var view = Cards().First(c => c.name.Contains("(" + card + ","));
            Assert.True(Host.Device.Tap(view.GetComponentsInChildren<Transform>().First(t => t.name == "actionTarget").gameObject), card);
            run.Run(30);
        }

        // Drags a card (and the cards on it) onto another card, as the event system delivers a drag and its drop.
        static void DragCard(GameRun run, string card, string onto)
        {
            EventListener Target(string c) => Cards().First(v => v.name.Contains("(" + c + ",")).GetComponentsInChildren<EventListener>().Single();
            var (from, data) = (Target(card), new PointerEventData(EventSystem.current));
            Input.PressMouseButton(0);
            from.OnPointerDown(data);
            from.OnBeginDrag(data);
            run.Run(10);
            from.OnDrag(data);
            Input.ReleaseMouseButton(0);
            from.OnPointerUp(data);
            Target(onto).OnDrop(data);
            from.OnEndDrag(data);
            run.Run(30);
        }

        static (CardSuits, CardRanks) Top(IMultiplayerUserProvider u, int pile)
        {
            var card = u.Desk.Cards[u.Desk.Tableaus[pile].cards.Last()];
            return (card.Suit, card.Rank);
        }

        internal static void TapIn<T>(GameRun run, int frames = 30) where T : Component
        {
            Assert.True(Host.Device.Tap(run.Find<T>().GetComponentsInChildren<Transform>().First(t => t.name == "actionTarget").gameObject));
            run.Run(frames);
        }

        static List<string> Labels(string name) => UnityEngine.Object.FindObjectsOfType<Graphic>().Where(g => g.name == name)
            .Select(g => g is Text t ? t.text : (g as TMPro.TMP_Text)?.text).Where(t => !string.IsNullOrEmpty(t)).ToList();

        static T OnServer<T>(Func<User, T> read)
        {
            T value = default;
            GameServerApp.EditUsers(u => value = read(u));
            return value;
        }

        internal static IEnumerable<RuntimeTableauInfo> Pile(IMultiplayerUserProvider u, TableauType type) =>
            u.Desk.Tableaus.Values.Where(t => t.type == type).OrderBy(t => t.tableauId);

        static int Pile(IMultiplayerUserProvider u, TableauType type, int index) => Pile(u, type).ElementAt(index).tableauId;

        // Columns' top cards: A♠, 2♠ (K♣ below), 7♣, 6♥ (A♥ below it), 7♦, K♥, 6♣ (2♥, then K♦ below it); the stock's top card Q♠.
        internal static StartDeskInfo Deal()
        {
            var deal = new LayoutGenerator().InitStartDesk();
            Top(deal, 3, 1, CardSuits.Hearts, CardRanks.Ace);
            Top(deal, 0, 0, CardSuits.Spades, CardRanks.Ace);
            Top(deal, 1, 0, CardSuits.Spades, CardRanks.Two);
            Top(deal, 2, 0, CardSuits.Clubs, CardRanks.Seven);
            Top(deal, 3, 0, CardSuits.Hearts, CardRanks.Six);
            Top(deal, 4, 0, CardSuits.Diamonds, CardRanks.Seven);
            Top(deal, 5, 0, CardSuits.Hearts, CardRanks.King);
            Top(deal, 6, 1, CardSuits.Hearts, CardRanks.Two);
            Top(deal, 6, 0, CardSuits.Clubs, CardRanks.Six);
            Top(deal, -1, 0, CardSuits.Spades, CardRanks.Queen);
            // Kings under the 2♠ and the 2♥: no ace there (the magnet passes over a card lying on one of its
            // foundation's top rank) and no 3♠ to follow the 2♠ home.
            Top(deal, 1, 1, CardSuits.Clubs, CardRanks.King);
            Top(deal, 6, 2, CardSuits.Diamonds, CardRanks.King);
            return deal;
        }

        // Puts the card depth cards below the top of a column (-1: the stock), swapping it with the card there.
        internal static void Top(StartDeskInfo deal, int column, int depth, CardSuits suit, CardRanks rank)
        {
            var piles = deal.CardsAtTableaus.Select(c => (IList<BaseCardInfo>)c).Append(deal.CardsAtStock).ToList();
            var target = column < 0 ? piles[7] : piles[column];
            var from = piles.First(p => p.Any(c => c.Suit == suit && c.Rank == rank));
            int i = from.IndexOf(from.First(c => c.Suit == suit && c.Rank == rank));
            int j = target.Count - 1 - depth;
            (from[i], target[j]) = (target[j], from[i]);
        }

        // One card a column (aces and twos, the stock the rest).
        static StartDeskInfo OneCardAColumn()
        {
            var deal = new LayoutGenerator().InitStartDesk();
            var tops = new[] { (CardSuits.Spades, CardRanks.Ace), (CardSuits.Hearts, CardRanks.Ace), (CardSuits.Diamonds, CardRanks.Ace),
                (CardSuits.Clubs, CardRanks.Ace), (CardSuits.Spades, CardRanks.Two), (CardSuits.Hearts, CardRanks.Two), (CardSuits.Diamonds, CardRanks.Two) };
            var all = deal.CardsAtTableaus.SelectMany(c => c).Concat(deal.CardsAtStock).ToList();
            deal.CardsAtTableaus = tops.Select(t => new List<BaseCardInfo> { all.First(c => c.Suit == t.Item1 && c.Rank == t.Item2) }).ToArray();
            deal.CardsAtStock = all.Where(c => !deal.CardsAtTableaus.Any(p => p.Contains(c))).ToArray();
            foreach (var c in deal.CardsAtTableaus.SelectMany(p => p)) c.IsOpened = true;
            return deal;
        }

        // Every suit home up to the king, but the top spades, each alone on a desk pile.
        static StartDeskInfo AllButOneCardHome() => AllButTopSpadesHome(1);

        static StartDeskInfo AllButTopSpadesHome(int left)
        {
            var suits = new[] { CardSuits.Clubs, CardSuits.Diamonds, CardSuits.Hearts, CardSuits.Spades };
            var ranks = new[] { CardRanks.Ace, CardRanks.Two, CardRanks.Three, CardRanks.Four, CardRanks.Five, CardRanks.Six,
                CardRanks.Seven, CardRanks.Eight, CardRanks.Nine, CardRanks.Ten, CardRanks.Jack, CardRanks.Queen, CardRanks.King };
            return new StartDeskInfo
            {
                CardsAtStock = new BaseCardInfo[0],
                CardsAtWaste = new BaseCardInfo[0],
                CardsAtFoundation = suits.Select(s => ranks.Take(s == CardSuits.Spades ? 13 - left : 13)
                    .Select(r => new BaseCardInfo(s, r, 0, SurprizeCardTypes.None, true)).ToList()).ToArray(),
                CardsAtTableaus = Enumerable.Range(0, 7).Select(i => i < left
                    ? new List<BaseCardInfo> { new BaseCardInfo(CardSuits.Spades, ranks[13 - left + i], 0, SurprizeCardTypes.None, true) }
                    : new List<BaseCardInfo>()).ToArray(),
            };
        }

        // A move as the card views ask for it, and its result.
        internal static CardsActionResultType Move(GameRun run, IMultiplayerUserProvider u, int from, int count, int to)
        {
            CardsActionResult result = null;
            u.MakeMove(from, count, to).Subscribe(r => result = r);
            run.Run(2);
            return result.result;
        }

        // Deals the whole stock to the waste, then turns the waste back over.
        internal static void PassThroughStock(GameRun run, IMultiplayerUserProvider u)
        {
            int stock = Pile(u, TableauType.Stock, 0), waste = Pile(u, TableauType.Waste, 0);
            while (u.Desk.Tableaus[stock].cards.Count > 0)
                Move(run, u, stock, 1, waste);
            Move(run, u, waste, u.Desk.Tableaus[waste].cards.Count, stock);
        }
    }
}
