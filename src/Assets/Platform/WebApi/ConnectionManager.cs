/*
 * Tracks outstanding HTTP failures and drives a single retry popup for them. Each NonifyAboutIssue
 * call counts one issue and queues its retry callback. When the queue was empty, the call also
 * raises the alert flag and the Changed event, reports the error, and shows a popup whose confirm
 * runs every queued callback and clears the queue. Each issue's resolution signal lowers the
 * count, and when none remain the alert flag and Changed switch back to no errors.
 */
using System;
using System.Collections.Generic;
using UniRx;
using UnityEngine;
using Zenject;
using Fabric.Answers;
using Assets.Platform.Common;
using Assets.Platform.WebApi.Core;

namespace Assets.Platform.WebApi
{
    public class ConnectionManager
    {
        private int _connectionIssuesCount;
        private bool _isHttpErrorsLastDispatchedValue;

        private readonly BoolReactiveProperty _httpAlertActive = new BoolReactiveProperty(false);
        public IReadOnlyReactiveProperty<bool> HttpAlertActive => _httpAlertActive;

        
        public event EventHandler<ConnectionStatusEventArgs> Changed = (sender, args) => { };
        public bool IsHttpErrors => _connectionIssuesCount > 0;

        private List<Action> _alertConfirmCallbacks = new List<Action>();
        private bool _isTryAgain;

        public bool IsNenworkReachable
        {
            get
            {
                bool nr = (Application.internetReachability != NetworkReachability.NotReachable);
                return nr;
            }
        }

        /// <summary>
        /// Zenject method injection supplies PlatformMain after construction.
        /// </summary>
        [Inject]
        public void Construct(PlatformMain platMain)
        {
            _platformMain = platMain;
        }

        private PlatformMain _platformMain;

        public void NonifyAboutIssue(IObservable<Unit> whenIssueResolved, Action confirmRetryCallback, ReportingService reportingService, Exception exception)
        {
            var wwwError = exception as WWWErrorException;
            // 99 is used when the exception is not a WWWErrorException; a WWW failure uses its
            // HTTP response code, and a TimeoutException sets 408.
            int errorCode = 99;
            WWW www = null;
            if(wwwError != null)
            {
                www = wwwError.WWW;
                errorCode = www.GetResponseCode();
            }
            if (exception is System.TimeoutException)
                errorCode = 408;
            Debug.Log("WWW RESPONCE CODE : " + errorCode);
            this._connectionIssuesCount++;
            Debug.Log(("[ConnectionManager] ADD connectionIssuesCount=" + _connectionIssuesCount + " this.alertConfirmCallbacks.Count=" + _alertConfirmCallbacks.Count).ToColorWhite());
            whenIssueResolved.Subscribe(u =>
            {
                _connectionIssuesCount--;
                Debug.Log(("[ConnectionManager] REMOVE connectionIssuesCount=" + _connectionIssuesCount + " this.alertConfirmCallbacks.Count=" + _alertConfirmCallbacks.Count).ToColorWhite());

                // Other issues are still open, so the alert stays up; the reset to 0 below also
                // corrects a count that went negative.
                if (_connectionIssuesCount > 0) return;
                _connectionIssuesCount = 0;
                _httpAlertActive.SetValueAndForceNotify(false);
                Changed(this, new ConnectionStatusEventArgs {IsHTTPErrors = false});
            });

			// The queue is cleared only by the popup's confirm, so a non-empty queue means a popup
			// is already showing and this callback waits for that confirm.
			if(this._alertConfirmCallbacks.Count != 0)
			{
				this._alertConfirmCallbacks.Add(confirmRetryCallback);
			}
			else
			{
				this._alertConfirmCallbacks.Add(confirmRetryCallback);
				this._httpAlertActive.SetValueAndForceNotify(true);
				this.Changed(this, new ConnectionStatusEventArgs {IsHTTPErrors = true });



				NoInternetPopUpHelper _noInternetHelp = new NoInternetPopUpHelper(errorCode, delegate ()
				{
					this._alertConfirmCallbacks.ForEach(delegate (Action actio)
					{
						actio();
					});
					// Replacing the list makes the next issue open a fresh popup.
					this._alertConfirmCallbacks = new List<Action>();
				});

                if (errorCode != 0)
                {
                    string urlStr = string.Empty;
                    string errorMessage = string.Empty;
                    if(www != null)
                    {
                        urlStr = www.url;
                        errorMessage = www.error;
                    }

                    Answers.LogCustom("Application errors", new Dictionary<string, object>
                    {
                        { "Force close", new {ErrorCode=errorCode, ForceCloseMessage=exception.Message.ToString(), Url = urlStr } }
                    });
                    
                    reportingService.Report("error/force_close", new {Url = urlStr, ErrorMessage = errorMessage, ErrorCode = errorCode });
                }

				_noInternetHelp.Show();
			}

        }
    }

    public class ConnectionStatusEventArgs : EventArgs
    {
        public bool IsHTTPErrors;
    }
}
