/*
 * An item id with a minimum and maximum amount and a float probability.
 */
namespace Assets.Platform.WebApi.DTO
{
    public class ProbabilityItem
    {
        public string ItemId { get; set; }

        public decimal MinAmount { get; set; }

        public decimal MaxAmount { get; set; }

        public float Probability { get; set; }
    }
}
