/*
 * The feature stored under key "rate_us", with an integer cooldown.
 */
namespace Assets.Platform.WebApi.DTO
{
    public class RateUsFeature : BaseFeature
    {
        public RateUsFeature() : base("rate_us")
        {
        }

        public int Cooldown { get; set; }
    }
}
