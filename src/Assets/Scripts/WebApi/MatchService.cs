/*
 * Holds the request and response shapes for match calls, plus a process-wide move counter.
 */
using Assets.Platform.WebApi.DTO;
using System;
using System.Threading;

namespace Assets.Scripts.WebApi
{
    public class CollectionData
    {
        public CountableItem[] Items { get; set; }

        public string MatchId { get; set; }

        public string LocationId { get; set; }
    }

    public class FinishMatchResult
    {
        public CountableItem[] LevelUpBonus { get; set; }
    }

    public class MatchLayout
    {
        public string MatchId { get; set; }

        public string LayoutJson { get; set; }
    }

    public class FinishMatch
    {
        public string MatchId { get; set; }

        public string WinnerId { get; set; }

        public long Xp { get; set; }

        public bool IsSolved { get; set; }

        public int StepsCount { get; set; }

        public int BombsCount { get; set; }
    }

    public static class MoveIndexerHelper
    {
        private static int _counter;

        /// <summary>
        /// Each read increments atomically and returns the new value, so after Reset the first read
        /// is 1 and the next is 2; past int.MaxValue it wraps to int.MinValue.
        /// </summary>
        public static int Index => Interlocked.Increment(ref _counter);

        public static void Reset()
        {
            _counter = 0;
        }
    }
}
