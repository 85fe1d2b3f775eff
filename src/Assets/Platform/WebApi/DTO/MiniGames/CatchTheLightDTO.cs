/*
 * Settings for the catch-the-light mini game: an enable flag, an unlock level and a default
 * marker. Its prizes are countable items that each carry a float speed.
 */
using Assets.Platform.MiniGames;
using System.Collections.Generic;

namespace Assets.Platform.WebApi.DTO.MiniGames
{
    public class CatchTheLightPrize : CountableItem
    {
        public float Speed { get; set; }
    }

    public class CatchTheLightSettings : IMiniGameSettings
    {
        public CatchTheLightSettings()
        {
            // Prizes starts as an empty list, so a new instance can be iterated without a null
            // check.
            Prizes = new List<CatchTheLightPrize>();
        }
        public string Id { get; set; }

        public string AppId { get; set; }
        public bool Enabled { get; set; }

        public long UnlockLevel { get; set; }

        public bool IsDefault { get; set; }

        public List<CatchTheLightPrize> Prizes { get; set; }
    }
}
