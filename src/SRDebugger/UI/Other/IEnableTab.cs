/*
 * A tab exposes a read-only flag saying whether it is enabled.
 */
namespace SRDebugger.UI.Other
{
    public interface IEnableTab
    {
        bool IsEnabled { get; }
    }
}
