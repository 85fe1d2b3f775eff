namespace SRDebugger
{
    /// <summary>
    /// Information about the package version
    /// </summary>
    public static class VersionInfo
    {
        /// <summary>
        /// Version number in the format Major.Minor.Patch
        /// </summary>
        public const string Version = "1.5.1";
    }
}
