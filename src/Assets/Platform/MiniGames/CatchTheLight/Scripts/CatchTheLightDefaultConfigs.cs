/*
 * Supplies fixed defaults for Catch the Light: four rounds and a ten-step prize ladder. Down the
 * ladder the amount rises from 10000 to 90000 while the speed rises by 2 at each step, from 2 to
 * 20.
 */
using System.Collections.Generic;
using Assets.Platform.WebApi.DTO.MiniGames;

namespace Assets.Platform.MiniGames.CatchTheLight.Scripts
{
    public class CatchTheLightDefaultConfigs
    {
        /// <summary>
        /// CatchTheLightGame uses this to reset the round count in OnEnable, in StartGame and in
        /// the initial info data.
        /// </summary>
        public const int RaundsCount = 4;
        public static readonly IList<CatchTheLightPrize> Prizes = new List<CatchTheLightPrize>()
        {
            new CatchTheLightPrize(){ Amount = 10000, Speed = 2 },
            new CatchTheLightPrize(){ Amount = 20000, Speed = 4 },
            new CatchTheLightPrize(){ Amount = 30000, Speed = 6 },
            new CatchTheLightPrize(){ Amount = 40000, Speed = 8 },
            new CatchTheLightPrize(){ Amount = 50000, Speed = 10 },
            new CatchTheLightPrize(){ Amount = 60000, Speed = 12 },
            new CatchTheLightPrize(){ Amount = 70000, Speed = 14 },
            new CatchTheLightPrize(){ Amount = 75000, Speed = 16 },
            new CatchTheLightPrize(){ Amount = 85000, Speed = 18 },
            new CatchTheLightPrize(){ Amount = 90000, Speed = 20 },
        };
    }
}
