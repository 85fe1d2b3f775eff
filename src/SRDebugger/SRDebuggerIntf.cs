/*
 * Callback delegates for visibility changes and for reporting whether an action succeeded.
 */
namespace SRDebugger
{
    public delegate void VisibilityChangedDelegate(bool isVisible);

    public delegate void ActionCompleteCallback(bool success);
}
