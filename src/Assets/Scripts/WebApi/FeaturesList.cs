/*
 * Feature entry registered with the base under "features_list"; its tutorial and surprise-card
 * flags both start as true.
 */
using Assets.Platform.WebApi.DTO;

namespace Assets.Scripts.WebApi
{
    public class FeaturesList : BaseFeature
    {
        public bool TutorialEnabled { get; set; }

        public bool SurpriseCards { get; set; }

        public FeaturesList() : base("features_list")
        {
            TutorialEnabled = true;
            SurpriseCards = true;
        }
    }
}
