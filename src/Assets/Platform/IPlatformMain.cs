namespace Assets.Platform
{
    /// <summary>
    /// Marks the platform's root component; nothing is reached through it yet.
    /// </summary>
    public interface IPlatformMain
    {
    }
}
