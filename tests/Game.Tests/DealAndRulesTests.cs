using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Controller;
using Core;
using Model;
using UniRx;
using Xunit;

namespace Game.Tests
{
    public class DealAndRulesTests
    {
        [Fact]
        public void DealHas52DistinctCardsInSevenColumnsAndTheStock()
        {
            var desk = new LayoutGenerator().InitStartDesk();

            Assert.Equal(Enumerable.Range(1, 7), desk.CardsAtTableaus.Select(c => c.Count));
            Assert.Equal(24, desk.CardsAtStock.Length);
            var all = desk.CardsAtTableaus.SelectMany(c => c).Concat(desk.CardsAtStock).ToList();
            Assert.Equal(52, all.Select(c => (c.Suit, c.Rank)).Distinct().Count());
        }

        [Fact]
        public void ARedSixGoesOnABlackSevenOnly()
        {
            var rules = new DefaultSolitaireRules(Provider.Create(), null);
            var cards = new Dictionary<int, RuntimeCardInfo>
            {
                [1] = new RuntimeCardInfo(1, CardSuits.Hearts, CardRanks.Six, 0, SurprizeCardTypes.None, true),
                [2] = new RuntimeCardInfo(2, CardSuits.Spades, CardRanks.Seven, 0, SurprizeCardTypes.None, true),
                [3] = new RuntimeCardInfo(3, CardSuits.Diamonds, CardRanks.Seven, 0, SurprizeCardTypes.None, true),
            };
            var tableaus = new Dictionary<int, RuntimeTableauInfo>
            {
                [10] = new RuntimeTableauInfo(10, TableauType.Desk),
                [11] = new RuntimeTableauInfo(11, TableauType.Desk),
                [12] = new RuntimeTableauInfo(12, TableauType.Desk),
            };
            tableaus[10].cards.Add(1);
            tableaus[11].cards.Add(2);
            tableaus[12].cards.Add(3);

            Assert.True(rules.CanPushCardsTo(new[] { 1 }, 11, tableaus, cards));
            Assert.False(rules.CanPushCardsTo(new[] { 1 }, 12, tableaus, cards));
        }

        /// <summary>The rules read only the player's move history from their user.</summary>
        public class Provider : DispatchProxy
        {
            public static IMultiplayerUserProvider Create() => Create<IMultiplayerUserProvider, Provider>();

            protected override object Invoke(MethodInfo method, object[] args) =>
                method.Name == "get_movesHistory" ? new ReactiveCollection<CardsActionResult>() : null;
        }
    }
}
