/*
 * Feature DTO whose key is fixed by its constructor. The remaining strings carry the invite link,
 * image id, title and description.
 */
namespace Assets.Platform.WebApi.DTO
{
    public class FbInviteFeature : BaseFeature
    {
        public FbInviteFeature():base("facebook"){}

        /// <summary>
        /// Данные для информационного окна
        /// </summary>
        public string FbInviteAppLink { get; set; }

        public string FbInviteImageId { get; set; }

        public string FbInviteTitle { get; set; }

        public string FbInviteDescription { get; set; }
    }
}
