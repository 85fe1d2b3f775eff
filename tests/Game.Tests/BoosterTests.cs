// The boosters in a match started from the lobby (hint, undo, magnet, joker, out of coins),
// driven through the scenes the start builds, by frames and taps; paid from the inventory first,
// else in coins through the "in_game" store, as the server stand-in books it.
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts;
using Assets.Scripts.Models.Common;
using Assets.Scripts.View.Windows.Locations;
using Core;
using GameServer;
using Model;
using Newtonsoft.Json;
using View;
using Xunit;

namespace Game.Tests
{
    public class BoosterTests
    {
        // The hint marks a useful move (a card to a foundation or one that turns a card over),
        // paid with a free hint; the mark goes at the next tap on a card.
        [Fact]
        public void Hint_marks_the_best_move_and_the_mark_goes_when_a_card_is_tapped()
        {
            using var run = Match();
            run.Tap("UseHintBoosterBtn");
            run.Run(5);
            var hint = Me.BoostersUsage.LastHint;
            Assert.Contains(Card(hint.cardFrom), new[] { "Spades,Ace", "Hearts,Six", "Clubs,Six" });
            Assert.True(run.Find<HintVFXView>() != null, run.Screen);
            Assert.Equal("x2", run.Text("UseHintBoosterBtn"));
            Assert.True(run.RunUntil(() => OnServer(u => Owned(u, "hint")) == 2, 300));

            TapCard(run, "Hearts,King");                                    // a card that cannot move
            Assert.Null(run.Find<HintVFXView>());
        }

        // Undo takes back the last move (paid with a free undo); after a move to a foundation or
        // a surprise card it is refused and costs nothing.
        [Fact]
        public void Undo_takes_back_the_last_move_and_is_refused_after_a_foundation_move_or_a_surprise_card()
        {
            using var run = Match(d =>
            {
                var loc = d.Location("loc_1");                               // one surprise card, under the 6♣
                loc["SurpriseCardProbability"] = 100;
                loc["SurpriseCardAmount"] = new System.Text.Json.Nodes.JsonArray(1, 2);
                loc["SurpriseCardLocationOnTableau"] = new System.Text.Json.Nodes.JsonArray(7, 7);
                loc["SurpriseCardRewardCoinsProbability"] = 0;              // its prize: a hint
                loc["SurpriseCardRewardBoosters"] = new System.Text.Json.Nodes.JsonArray(true, false, false, false);
            });
            TapCard(run, "Hearts,Six");                                      // onto the 7♣; the A♥ turns up
            Assert.Equal(("Hearts,Six", "Hearts,Ace"), (Top(2), Top(3)));
            run.Tap("UseUndoBoosterBtn");
            run.Run(10);
            Assert.Equal(("Clubs,Seven", "Hearts,Six"), (Top(2), Top(3)));
            Assert.False(Me.Desk.Cards[Pile(TableauType.Desk, 3)[^2]].IsOpened);
            Assert.Equal("x2", run.Text("UseUndoBoosterBtn"));
            Assert.True(run.RunUntil(() => OnServer(u => Owned(u, "undo")) == 2, 300));

            TapCard(run, "Spades,Ace");                                      // to a foundation
            Assert.Equal("Spades,Ace", Top(0, TableauType.Foundation));
            run.Tap("UseUndoBoosterBtn");
            run.Run(10);
            Assert.Equal("Spades,Ace", Top(0, TableauType.Foundation));

            TapCard(run, "Clubs,Six");                                       // onto the 7♦; the surprise card turns up
            Assert.True(run.RunUntil(() => Me.movesHistory.Any(m => m.result == Controller.CardsActionResultType.SurpticeCardSuccess), 300));
            run.Run(60);
            run.Tap("UseUndoBoosterBtn");
            run.Run(10);
            Assert.Equal("Clubs,Six", Top(4));
            Assert.Equal("x2", run.Text("UseUndoBoosterBtn"));
            Assert.Equal(2, OnServer(u => Owned(u, "undo")));
            Assert.True(run.RunUntil(() => run.Text("UseHintBoosterBtn") == "x4", 300));   // the prize is counted
            Assert.True(run.RunUntil(() => OnServer(u => Owned(u, "hint")) == 4, 300));
        }

        // The magnet is bought once (the free one), then switched off and on at no charge; while
        // on, what can go to a foundation goes there, at once and after each move.
        [Fact]
        public void Magnet_is_bought_once_and_while_on_sends_cards_to_the_foundations_after_each_move()
        {
            using var run = Match();
            var coins = OnServer(u => u.Wallet["coins"]);
            run.Tap("UseMagnetBoosterBtn");
            Assert.True(run.RunUntil(() => Top(1, TableauType.Foundation) == "Spades,Two" || Top(0, TableauType.Foundation) == "Spades,Two", 300), run.Screen);
            Assert.Equal("Active", run.Text("UseMagnetBoosterBtn"));
            Assert.True(run.RunUntil(() => OnServer(u => Owned(u, "magnet")) == 0, 300));

            TapCard(run, "Hearts,Six");                                      // turns up the A♥, which goes home
            Assert.True(run.RunUntil(() => Foundations().Contains("Hearts,Ace"), 300));

            run.Tap("UseMagnetBoosterBtn");                                         // off: the 2♥ under the 6♣ stays
            Assert.NotEqual("Active", run.Text("UseMagnetBoosterBtn"));
            TapCard(run, "Clubs,Six");
            run.Run(30);
            Assert.Equal("Hearts,Two", Top(6));

            run.Tap("UseMagnetBoosterBtn");                                         // on again, unpaid
            Assert.True(run.RunUntil(() => Foundations().Contains("Hearts,Two"), 300));
            Assert.Equal(coins, OnServer(u => u.Wallet["coins"]));
            Assert.Equal("Active", run.Text("UseMagnetBoosterBtn"));
        }

        // Joker: tap it, then a pile: the bomb falls and the pile's deepest closed card goes to the
        // waste; the first is free, the second costs its coins, then the game_settings maximum (2) locks it.
        [Fact]
        public void Joker_bombs_a_pile_moving_its_closed_card_to_the_waste_up_to_the_maximum_per_match()
        {
            using var run = Match();
            run.Tap("UseBombBoosterBtn");
            run.Run(5);
            Assert.Equal("Active", run.Text("UseBombBoosterBtn"));
            var closed = Card(Pile(TableauType.Desk, 6).Last(c => !Me.Desk.Cards[c].IsOpened));
            TapPile(run, 6);
            Assert.True(run.RunUntil(() => Top(0, TableauType.Waste) == closed, 300), run.Screen);
            Assert.DoesNotContain(closed, Pile(TableauType.Desk, 6).Select(Card));
            Assert.True(run.RunUntil(() => OnServer(u => Owned(u, "joker")) == 0, 300));

            run.Tap("UseUndoBoosterBtn");                                           // refused after a booster
            run.Run(10);
            Assert.Equal(closed, Top(0, TableauType.Waste));

            var coins = OnServer(u => u.Wallet["coins"]);
            Assert.Equal("120", run.Text("UseBombBoosterBtn"));                // no free joker left: its price
            Assert.True(run.RunUntil(() => run.Find("UseBombBoosterBtn").GetComponent<UnityEngine.UI.Button>().interactable, 600));  // the bomb's end
            run.Tap("UseBombBoosterBtn");
            run.Run(5);
            TapPile(run, 5);
            Assert.True(run.RunUntil(() => run.Text("UseBombBoosterBtn") == "USED", 600), run.Screen);
            Assert.True(run.RunUntil(() => OnServer(u => u.Wallet["coins"]) == coins - 120, 300));
            var bubble = run.Find<BoosterButtonsPanel>().transform.Find("_tutorialTextBubble").gameObject;
            Assert.Equal(0.5f, run.Find("UseBombBoosterBtn").GetComponent<UnityEngine.UI.Image>().color.a);   // locked: dimmed
            Assert.False(bubble.activeSelf);
            run.Tap("UseBombBoosterBtn");                                           // a tap when locked: the bubble for 2 s
            run.Run(5);
            Assert.Equal("USED", run.Text("UseBombBoosterBtn"));
            Assert.True(bubble.activeSelf);
            Assert.Equal("THE JOKER BOOSTER CAN BE USED ONLY TWICE IN A GAME", run.Text("_tutorialTextBubble"));
            Assert.True(run.RunUntil(() => !bubble.activeSelf, 120));
            Assert.Equal(coins - 120, OnServer(u => u.Wallet["coins"]));
        }

        // With no free hint and fewer coins than its price, the hint button shows the price and a
        // tap opens the store instead; nothing is paid.
        [Fact]
        public void A_booster_with_no_free_count_and_too_few_coins_opens_the_store()
        {
            using var run = Match(d =>
            {
                d.NewUser["Wallet"]["coins"] = 130m;                             // 30 left after the entrance fee
                d.NewUser["Inventory"] = new System.Text.Json.Nodes.JsonArray(
                    System.Text.Json.Nodes.JsonNode.Parse("{\"ItemId\": \"ring_1\", \"Amount\": 1}"));
            });
            Assert.Equal("50", run.Text("UseHintBoosterBtn"));
            Assert.Equal("30", run.Text("UseUndoBoosterBtn"));
            Assert.Null(run.Find<Assets.Platform.StoreComponent.Scripts.Store>());
            run.Tap("UseHintBoosterBtn");
            Assert.True(run.RunUntil(() => run.Find<Assets.Platform.StoreComponent.Scripts.Store>() != null, 60), run.Screen);
            Assert.Null(run.Find<HintVFXView>());
            Assert.Equal(30m, OnServer(u => u.Wallet["coins"]));
        }

        // The bot's own joker: stuck at the deal (no move on its desk, none for its stock's cards),
        // with the AI rule's one bomb and its end-game chance at 1 it bombs its first pile holding
        // a closed card; the player sees it on the opponent's side.
        [Fact]
        public void The_bots_joker_shows_on_the_opponents_side()
        {
            using var run = Match(d =>
            {
                foreach (var s in d.Match["Rules"]["loc_1"]["AiRule"]["Settings"].AsArray())
                    if ((string)s["Key"] is "ai_bombsCount" or "ai_endGame") s["Value"] = 1;
                    else if (((string)s["Key"]).StartsWith("ai_stepDelay")) s["Value"] = 600;   // nothing after the joker
            }, StuckDeal());
            var queen = Me.OpponentFoundations.Cards.Values.Single(c => c.Suit == CardSuits.Hearts && c.Rank == CardRanks.Queen);
            Assert.True(run.RunUntil(() => queen.IsOpened, 600), run.Screen);  // ~5 s: the bot's first step
            Assert.Equal(Me.Desk.Tableaus.Values.Single(t => t.type == TableauType.Waste).tableauId, queen.OwnerId);
            Assert.Contains("Hearts,Queen", Pile(TableauType.Desk, 1).Select(Card));   // the player's own desk is untouched
            Assert.Null(run.Find<View.BombBoosterView>());
        }

        // ---------- helpers ----------

        // A guest's match in the first location, started by taps from the lobby, on
        // MatchTests.Deal(), by a player past the tutorial; no surprise cards unless edit (of the served data) adds them.
        static GameRun Match(Action<GameData> edit = null, StartDeskInfo? deal = null)
        {
            var run = new GameRun();
            GameServerApp.EditData(d =>
            {
                d.Location("loc_1")["SurpriseCardProbability"] = 0;
                d.NewUser["Custom"]["completedTutorialStep"] = "WelcomeBonusTutorial";    // a player past the tutorial
                edit?.Invoke(d);
            });
            Assert.True(run.RunUntil(() => run.IsShown("GuestButton") || run.Find<LobbyWindow>() != null, 900), run.Screen);
            if (run.IsShown("GuestButton")) run.Tap("GuestButton");
            Assert.True(run.RunUntil(() => run.IsShown("PlayLocation"), 900), run.Screen);
            run.Run(30);
            GameServerApp.NextLayout = JsonConvert.SerializeObject(deal ?? MatchTests.Deal());
            run.Tap("PlayLocation");
            Assert.True(run.RunUntil(() => Sk<GameSessionModel>().GameState.Value == EGameState.GamePlay, 1200), run.Screen);
            run.Run(30);
            return run;
        }

        static T Sk<T>() => SKLoaderInstaller.DiContainer.Resolve<T>();

        static IMultiplayerUserProvider Me => Sk<MultiplayerModel>().MyUser;

        static T OnServer<T>(Func<User, T> read)
        {
            T value = default;
            GameServerApp.EditUsers(u => value = read(u));
            return value;
        }

        static decimal Owned(User u, string item) => u.Inventory.Where(e => e.ItemId == item).Sum(e => e.Amount);

        static List<int> Pile(TableauType type, int index) =>
            Me.Desk.Tableaus.Values.Where(t => t.type == type).OrderBy(t => t.tableauId).ElementAt(index).cards;

        static string Top(int index, TableauType type = TableauType.Desk) => Pile(type, index).Select(Card).LastOrDefault();

        static List<string> Foundations() => Enumerable.Range(0, 4).SelectMany(i => Pile(TableauType.Foundation, i).Select(Card)).ToList();

        // A tap on a desk pile (column index), as when the joker waits for its pile.
        static void TapPile(GameRun run, int column)
        {
            Assert.True(Host.Device.Tap(run.Find<GamePlayWindow>().DeckTableaus[column].transform.Find("actionTarget").gameObject));
            run.Run(2);
        }

        static string Card(int id) => Me.Desk.Cards[id].Suit + "," + Me.Desk.Cards[id].Rank;

        // A finger's tap on a card: the press the hint mark waits for, then pointer down, up and click.
        static void TapCard(GameRun run, string card)
        {
            Assert.True(Host.Device.Tap(run.Find("CardView (" + card + ", None)").transform.Find("actionTarget").gameObject), card);
            run.Run(20);
        }

        // All tops black (K, K, Q, Q, J, J, 10: none fits on another), the aces and the red cards that
        // would fit on them closed, so neither a desk card nor any of the stock's cards can move.
        static StartDeskInfo StuckDeal()
        {
            var deal = new LayoutGenerator().InitStartDesk();
            var tops = new[] { (CardSuits.Spades, CardRanks.King), (CardSuits.Clubs, CardRanks.King), (CardSuits.Spades, CardRanks.Queen),
                (CardSuits.Clubs, CardRanks.Queen), (CardSuits.Spades, CardRanks.Jack), (CardSuits.Clubs, CardRanks.Jack), (CardSuits.Spades, CardRanks.Ten) };
            for (int i = 0; i < 7; i++) MatchTests.Top(deal, i, 0, tops[i].Item1, tops[i].Item2);
            var closed = new[] { CardRanks.Queen, CardRanks.Jack, CardRanks.Ten, CardRanks.Nine }
                .SelectMany(r => new[] { (CardSuits.Hearts, r), (CardSuits.Diamonds, r) })
                .Concat(new[] { CardSuits.Spades, CardSuits.Hearts, CardSuits.Diamonds, CardSuits.Clubs }.Select(s => (s, CardRanks.Ace))).ToList();
            int n = 0;                                                       // the 2nd card of the 2nd column: the ♥Q
            for (int column = 1; column < 7 && n < closed.Count; column++)
                for (int depth = 1; depth <= column && n < closed.Count; depth++, n++)
                    MatchTests.Top(deal, column, depth, closed[n].Item1, closed[n].Item2);
            return deal;
        }
    }
}
