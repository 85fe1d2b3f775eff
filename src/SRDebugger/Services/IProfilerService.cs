namespace SRDebugger.Services
{
    using Internal;

    /// <summary>
    /// Service which the profiler tab binds to
    /// </summary>
    public interface IProfilerService
    {
        /// <summary>
        /// Gets the average time of a frame (over a 1 second period)
        /// </summary>
        float AverageFrameTime { get; }

        /// <summary>
        /// Gets the last profiled frame time.
        /// </summary>
        float LastFrameTime { get; }

        /// <summary>
        /// Gets the collection of profiler frames.
        /// </summary>
        /// <value>The frame buffer.</value>
        CircularBuffer<ProfilerFrame> FrameBuffer { get; }
    }

    /// <summary>
    /// Details about a profiler frame
    /// </summary>
    public struct ProfilerFrame
    {
        /// <summary>
        /// Length from Time.realtimeSinceStartup that the frame took to render (seconds)
        /// </summary>
        public double FrameTime;

        /// <summary>
        /// Time taken outside of OnRender (seconds)
        /// </summary>
        public double OtherTime;

        /// <summary>
        /// Time taken inside OnRender (seconds)
        /// </summary>
        public double RenderTime;

        /// <summary>
        /// Time take in FixedUpdate or Update calls (seconds)
        /// </summary>
        public double UpdateTime;
    }
}
