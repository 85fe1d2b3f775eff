/*
 * Sends an SRDebugger bug report to the server. SendBugReport uses DebugReportWriter to pack the
 * email, the description, formatted system info, a console dump and the screenshot into one byte
 * array. It then posts that array as octet-stream to the BugReport endpoint, adding a bearer
 * header when an access token is present. The outcome reaches the caller only through
 * completeHandler.
 */
using System;
using System.Collections.Generic;
using SRDebugger;
using SRDebugger.Services;
using Zenject;
using SRF;
using Assets.Platform.WebApi.Core;
using UniRx;
using Object = System.Object;

namespace Assets.Platform.WebApi
{
    class BugReportService : Singleton<BugReportService>, IBugReportService
    {
        private HttpProxy httpProxy;

        protected BugReportService()
        {
            // Resolved from the static container at construction, so that container must be set up
            // before the singleton is first created.
            httpProxy = PlatformInstaller.DiContainer.Resolve<HttpProxy>();
        }

        public void SendBugReport(BugReport report, BugReportCompleteCallback completeHandler, BugReportProgressCallback progressCallback = null)
        {
            var _DebugReportWriter = new DebugReportWriter();
            _DebugReportWriter.Add("title", report.Email);
            _DebugReportWriter.Add("description", report.UserDescription);
            _DebugReportWriter.Add("sys_info", GetSystemInfoString(report.SystemInformation));
            _DebugReportWriter.Add("console", CreateConsoleDump(report.ConsoleLog));
            _DebugReportWriter.Add("screenshot", report.ScreenshotData);

            byte[] data = _DebugReportWriter.GetData();
            
            Dictionary<string, string> headers = GetHeaders(data.LongLength);
            
            // completeHandler gets true with no message when a response arrives, and false with
            // the error text on failure.
            httpProxy.Post(WebApiConfig.Instance.ApiUrl + "BugReport", data, headers)
                .Subscribe(res => {completeHandler(true, null); }
                            ,err => { completeHandler(false, err.ToString()); });
        }

        private static Dictionary<string, string> GetHeaders(long length)
        {
            var _Headers = new Dictionary<string, string>
            {
                {"Content-Type", "application/octet-stream"},
            };

            if (!string.IsNullOrEmpty(AuthData.AccessToken))
            {
                _Headers.Add("authorization", "Bearer " + AuthData.AccessToken);
            }

            return _Headers;
        }

        /// <summary>
        /// Produces one block per category; for example, category App with Version 1 gives
        /// "[App]\n\tVersion : 1\n\n". An empty dictionary gives an empty string.
        /// </summary>
        private string GetSystemInfoString(Dictionary<string, Dictionary<string, object>> sInfo)
        {
            string _InfoString = string.Empty;
            
            foreach (KeyValuePair<string, Dictionary<string, Object>> _Category in sInfo)
            {
                _InfoString += "[" + _Category.Key + "]\n";

                foreach (KeyValuePair<string, Object> _Item in _Category.Value)
                {
                    _InfoString += "\t" + _Item.Key + " : " + _Item.Value + "\n";
                }
                _InfoString += "\n";
            }

            return _InfoString;
        }

        /// <summary>
        /// Each entry becomes a leading newline, then "[LogType]", the message and the stack trace
        /// on separate lines, then the repeat count only when it is above 1.
        /// </summary>
        private string CreateConsoleDump(List<ConsoleEntry> consoleLog)
        {
            string _EntryString = string.Empty;
            foreach (ConsoleEntry _Entry in consoleLog)
            {
                _EntryString += "\n";
                _EntryString += "[" + _Entry.LogType + "]\n";
                _EntryString += _Entry.Message + "\n";
                _EntryString += _Entry.StackTrace + "\n";
                if (_Entry.Count > 1)
                {
                    _EntryString += _Entry.Count + "\n";
                }
            }

            return _EntryString;
        }
    }
}
