namespace Assets.Platform.Facebook.Scripts
{
    /// <summary>
    /// App events logged to Facebook under their member names; the game logs none yet.
    /// </summary>
    public enum FaceBookEventTypes
    {
    }
}
