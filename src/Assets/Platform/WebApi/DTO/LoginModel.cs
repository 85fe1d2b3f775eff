/*
 * Login request and response shapes. The request sends an Fb access token, a guest token and
 * device info. The response returns an access token, a guest token and an UpdateFbToken flag.
 */
namespace Assets.Platform.WebApi.DTO
{
    public class LoginRequest
    {
        public LoginRequest()
        {

        }

        public string FbAccessToken { get; set; }

        public string GuestToken { get; set; }

        public DeviceInfo DeviceInfo { get; set; }
    }

    public class LoginResopnce
    {
        public LoginResopnce()
        {

        }

        public string AccessToken { get; set; }

        public string GuestToken { get; set; }

        public bool UpdateFbToken { get; set; }
    }
}
