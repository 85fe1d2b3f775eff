using UniRx;

namespace Assets.Platform.Common
{
    public static class PlatformSchedulers
    {
        /// <summary>
        /// Timers of the platform code run on the main thread, like the rest of the game.
        /// </summary>
        public static IScheduler ProjectScheduler
        {
            get { return Scheduler.MainThread; }
        }
    }
}
