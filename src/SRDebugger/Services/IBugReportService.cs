/*
 * Sends a bug report, reporting progress as a float through an optional callback and completion
 * with a success flag and error message.
 */
namespace SRDebugger.Services
{
    public delegate void BugReportCompleteCallback(bool didSucceed, string errorMessage);

    public delegate void BugReportProgressCallback(float progress);

    public interface IBugReportService
    {
        /// <summary>
        /// Send a Bug report
        /// </summary>
        void SendBugReport(BugReport report, BugReportCompleteCallback completeHandler,
            BugReportProgressCallback progressCallback = null);
    }
}
