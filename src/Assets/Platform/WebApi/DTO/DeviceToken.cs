/*
 * DTO pairing a token string with a flag for whether it's enabled.
 */
namespace Assets.Platform.WebApi.DTO
{
    public class DeviceToken
    {
        public DeviceToken() { }

        public string Token { get; set; }

        public bool Enabled { get; set; }
    }
}
