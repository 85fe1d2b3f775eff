namespace SRDebugger
{
    /// <summary>
    /// Available tabs in the debug panel
    /// </summary>
    public enum DefaultTabs
    {
        /// <summary>
        /// SystemInformation is zero, and member order sets each tab's number.
        /// </summary>
        SystemInformation,
        Options,
        Console,
        Profiler,
        BugReporter
    }
}
