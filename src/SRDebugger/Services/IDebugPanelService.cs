namespace SRDebugger.Services
{
    using System;

    /// <summary>
    /// Service for interacting with the on-screen debug panel
    /// </summary>
    public interface IDebugPanelService
    {
        /// <summary>
        /// Gets a value indicating whether the debug panel is loaded and currently available.
        /// If not loaded, it will be loaded on-demand when you try to show or open a tab.
        /// </summary>
        bool IsLoaded { get; }

        /// <summary>
        /// Gets or sets a value indicating whether the debug panel is visible on screen.
        /// </summary>
        bool IsVisible { get; set; }

        /// <summary>
        /// Null means no tab is active. Check HasValue first, because reading Value when it is
        /// empty throws InvalidOperationException.
        /// </summary>
        Nullable<DefaultTabs> ActiveTab { get; }

        /// <summary>
        /// Unload the debug panel. Can be used to release memory
        /// while the debugger is not in use. Will be reloaded on demand.
        /// </summary>
        void Unload();

        /// <summary>
        /// Enable the debug panel and open the specific tab.
        /// </summary>
        /// <param name="tab"></param>
        void OpenTab(DefaultTabs tab);

        /// <summary>
        /// Event raised when <see cref="IsVisible"/> changes.
        /// </summary>
        event Action<IDebugPanelService, bool> VisibilityChanged;
    }
}
