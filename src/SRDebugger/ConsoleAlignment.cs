/*
 * Docks the console at top or bottom; IDockConsoleService.Alignment uses it.
 */
namespace SRDebugger
{
    public enum ConsoleAlignment
    {
        Top,
        Bottom
    }
}
