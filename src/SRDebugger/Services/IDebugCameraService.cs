namespace SRDebugger.Services
{
    using UnityEngine;

    /// <summary>
    /// Debugger floating panel and trigger sit on a separate camera to prevent overlap clashes with other cameras - this service returns that camera
    /// </summary>
    public interface IDebugCameraService
    {
        /// <summary>
        /// Gets the debug camera.
        /// </summary>
        Camera Camera { get; }
    }
}
