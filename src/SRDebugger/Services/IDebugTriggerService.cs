namespace SRDebugger.Services
{
    /// <summary>
    /// Service for controlling the debugger trigger.
    /// Used to show the debugger panel.
    /// </summary>
    public interface IDebugTriggerService
    {
        /// <summary>
        /// Gets or sets a value indicating whether the debugger trigger is enabled.
        /// This can also prevent the debug panel from being shown.
        /// </summary>
        bool IsEnabled { get; set; }

        /// <summary>
        /// Gets or sets the position of the debugger trigger on the screen.
        /// </summary>
        PinAlignment Position { get; set; }
    }
}
