using System.Linq;
using Core;
using Model;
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
    }
}
