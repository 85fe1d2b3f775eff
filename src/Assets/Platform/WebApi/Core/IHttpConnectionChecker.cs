using UniRx;


namespace Assets.Platform.WebApi.Core
{
    public interface IHttpConnectionChecker
    {
        /// <summary>
        /// Stupid counter, increase value when connection was checked and connection status is slow
        /// Reset when connection status is good
        /// </summary>
        IReadOnlyReactiveProperty<int> SlowConnectionCounter { get; }

        /// <summary>
        /// Allow checker to handle slow connection, default handler must/can save current state
        /// </summary>
        void SetDefaultSlowConnectionHandler();

        /// <summary>
        /// Remove handler, checker will not save state, if it's saved before - will reset saved state
        /// </summary>
        void RemoveSlowConnectionHandler();

        /// <summary>
        /// Set custom handler for slow connection 
        /// </summary>
        /// <param name="handler">custom handler</param>
        void SetSlowConnectionHandler(ISlowConnectionHandler handler);

        /// <summary>
        /// Both arguments are whole seconds. The first is the wait limit. The second is how long a
        /// slow-connection state is kept.
        /// </summary>
        void SetTimeoutsInSeconds(int waitTimeoutInSeconds, int keepSlowConnectionStateTimeoutInSeconds);
        /// <summary>
        /// Wait for timeout, throw exception if time out was reached
        /// </summary>
        /// <returns>timeout in seconds</returns>
        int WaitForTimeout();
    }
}
