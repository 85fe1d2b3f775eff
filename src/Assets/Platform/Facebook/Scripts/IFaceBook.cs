namespace Assets.Platform.Facebook.Scripts
{
    /// <summary>
    /// Marks the Facebook service; callers use the FaceBook class itself.
    /// </summary>
    public interface IFaceBook
    {
    }
}
