namespace SRDebugger.Services
{
    /// <summary>
    /// Service for working with the dock console
    /// </summary>
    public interface IDockConsoleService
    {
        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="SRDebugger.Services.IDockConsoleService"/> is visible. This is
        /// used to display alerts, for example when hidden and build errors occur they will be displayed as an alert.
        /// </summary>
        /// <value><c>true</c> if visible; otherwise, <c>false</c>.</value>
        bool IsVisible { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the dock console is expanded
        /// </summary>
        /// <value><c>true</c> if expanded; otherwise, <c>false</c>.</value>
        bool IsExpanded { get; set; }

        /// <summary>
        /// Gets or sets the alignment of the console
        /// </summary>
        /// <value>The alignment.</value>
        ConsoleAlignment Alignment { get; set; }
    }
}
