/*
 * Location settings layered on BaseLocation: entry fee, prizes, XP amounts, reward progress and
 * surprise-card tuning.
 */
using Assets.Platform.WebApi.DTO;

namespace Assets.Scripts.WebApi.Models
{
    public class Location : BaseLocation
    {
        public string Hints { get; set; }

        public float XpMultiplayer { get; set; }

        public CountableItem[] EntranceFee { get; set; }

        public CountableItem[] WinPrize { get; set; }

        public string BoostersStoreId { get; set; }

        /// <summary>
        /// This probability is an int, while the two surprise-card reward probabilities below are
        /// floats.
        /// </summary>
        public int SurpriseCardProbability { get; set; }

        public int[] SurpriseCardAmount { get; set; }

        public int[] SurpriseCardLocationOnTableau { get; set; }

        public float SurpriseCardRewardCoinsProbability { get; set; }

        public float SurpriseCardRewardBoostersProbability { get; set; }

        public int[] SurpriseCardRewardCoins { get; set; }

        public bool[] SurpriseCardRewardBoosters { get; set; }

        public int WinningXp { get; set; }

        public int SendingToFoundationBeforeOpponentXp { get; set; }

        public int SendingToFoundationFromTableauXp { get; set; }

        public int SendingToFoundationFromWasteXp { get; set; }

        public int RewardsWinningsCount { get; set; }

        public CountableItem[] Rewards { get; set; }

        /// <summary>
        /// The arrays start pre-sized rather than null: two ints each for amount, tableau location
        /// and reward coins, and four bools for booster rewards. All read zero or false until
        /// replaced.
        /// </summary>
        public Location()
        {
            SurpriseCardAmount = new int[2];
            SurpriseCardLocationOnTableau = new int[2];
            SurpriseCardRewardCoins = new int[2];
            SurpriseCardRewardBoosters = new bool[4];
        }
    }
}
