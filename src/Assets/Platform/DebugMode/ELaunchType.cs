namespace Assets.Platform.DebugMode
{
    /// <summary>
    /// Server environment to launch against; the Debug ones also enable the debug tools. Prod is
    /// zero, the value read when no launch type was forced.
    /// </summary>
    public enum ELaunchType
    {
        Prod = 0,
        Dev,
        DevDebug,
        ProdDebug
    }
}
