/*
 * Holds the user id and display name that OnFBUserDataSuccessEvent carries.
 */
namespace Assets.Platform.Facebook.Scripts
{
    public class FaceBookUserData
    {
        public string Id { get; set; }

        public string UserName { get; set; }
    }
}
