namespace Assets.Platform.Facebook.Scripts
{
    /// <summary>
    /// A permission's status as Facebook reports it; anything else reads as invalid.
    /// </summary>
    public enum PermissionStatus
    {
        granted,
        invalid
    }
}
