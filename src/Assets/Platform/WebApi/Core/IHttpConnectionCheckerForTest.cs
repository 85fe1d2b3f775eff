using UniRx;


namespace Assets.Platform.WebApi.Core
{
    /// <summary>
    /// This is a separate interface, so holders of IHttpConnectionChecker alone cannot reach the
    /// scheduler setter.
    /// </summary>
    public interface IHttpConnectionCheckerForTest
    {
        /// <summary>
        /// Scheduler is used to wait before making next check. Default is ThreadPool
        /// </summary>
        void SetCustomScheduler(IScheduler scheduler);
    }
}
