/*
 * Response to starting a match: the match id, bot opponent and strength, layout JSON and AI rule
 * tables.
 */
namespace Assets.Scripts.WebApi.Models
{
    public class StartMatchResult
    {
        public string MatchId { get; set; }

        public AiRule AiRule { get; set; }

        public BotCharacter Opponent { get; set; }

        public int BotStrength { get; set; }

        public string BotName { get; set; }

        public string LayoutJson;

        public bool UseSolvableLayouts { get; set; }
    }

    public class AiRule
    {
        /// <summary>
        /// Both arrays start empty rather than null, so iterating a default AiRule yields nothing.
        /// </summary>
        public AiRuleItem[] Settings = new AiRuleItem[] { };
        public SpeedScoreDelta[] SpeedScoreDelta = new SpeedScoreDelta[] {};
    }

    public class SpeedScoreDelta
    {
        public int DeltaScore { get; set; }
        public int SpeedIncrease { get; set; }
    }
}
