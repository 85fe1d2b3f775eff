/*
 * Event handler delegate that receives the console service raising the update.
 */
namespace SRDebugger.Services
{
    public delegate void ConsoleUpdatedEventHandler(IConsoleService console);
}
