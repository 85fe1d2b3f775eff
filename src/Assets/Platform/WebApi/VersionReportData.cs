namespace Assets.Platform.WebApi
{
    /// <summary>
    /// Report data holding the app version; the reporting services read its properties by
    /// reflection.
    /// </summary>
    public class VersionReportData<T>
    {
        public T appVersion { get; private set; }

        public VersionReportData(T appVersion)
        {
            this.appVersion = appVersion;
        }
    }
}
