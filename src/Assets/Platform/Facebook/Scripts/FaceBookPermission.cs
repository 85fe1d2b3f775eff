namespace Assets.Platform.Facebook.Scripts
{
    /// <summary>
    /// Read permissions asked at login; the names are Facebook's own, as sent and received.
    /// </summary>
    public enum FaceBookPermission
    {
        public_profile,
        email,
        user_friends,
        invalid
    }
}
