namespace Assets.Platform.WebApi
{
    /// <summary>
    /// Report data with one value; the reporting services read its properties by reflection.
    /// </summary>
    public class RemainsLaunchReportData<T>
    {
        public T value { get; private set; }

        public RemainsLaunchReportData(T value)
        {
            this.value = value;
        }
    }
}
