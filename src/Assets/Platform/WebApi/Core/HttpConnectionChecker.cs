/*
 * Counts sent HTTP requests that run past a wait timeout and raises a slow-connection alert. A
 * caller calls WaitForTimeout before sending, gets an id, and calls DisposeTimeoutChacker with
 * that id once the request ends. If the wait timer fires first, the id joins the slow list,
 * SlowConnectionCounter is pushed the list size, and the handler is asked to show an alert. A
 * second timer later drops the id on its own. DefaultSlowConnectionHandler keeps at most one of
 * its popups open at a time.
 */
using Assets.Platform;
using Assets.Platform.Common;
using System;
using System.Collections.Generic;
using UniRx;
using UnityEngine;

namespace Assets.Platform.WebApi.Core
{
    public class HttpConnectionChecker : IHttpConnectionChecker, IHttpConnectionCheckerForTest
    {
        /// <summary>
        /// Last issued id. It is incremented before use, so ids start at 1.
        /// </summary>
        private int _requestCounter;

        /// <summary>
        /// Wait-timer subscription for each request id still being watched.
        /// </summary>
        private Dictionary<int, IDisposable> _requestsListeners = new Dictionary<int, IDisposable>();

        /// <summary>
        /// Ids whose wait timer fired and that haven't been cleared yet. Its size is the value
        /// SlowConnectionCounter holds.
        /// </summary>
        private List<int> _foultRequestsIds = new List<int>();

        // Время ожидания перед тем как считать запрос зависшим. (Меняется настройками)
        private int _waitTimeoutInSeconds = 20;

        // Время удержания состояния _slowConnectionCounter. (Меняется настройками)
        private int _keepSlowConnectionStateTimeoutInSeconds = 30;

        private IntReactiveProperty _slowConnectionCounter = new IntReactiveProperty(0);
        public IReadOnlyReactiveProperty<int> SlowConnectionCounter => _slowConnectionCounter;

        /// <summary>
        /// Null after RemoveSlowConnectionHandler. Timeouts then still count, but no alert is
        /// shown.
        /// </summary>
        private ISlowConnectionHandler _slowConnectionHandler;

        /// <summary>
        /// Runs the wait timer. It can be replaced through the test interface so tests can drive
        /// time.
        /// </summary>
        private IScheduler _scheduler;


        public HttpConnectionChecker()
        {
            SetDefaultSlowConnectionHandler();
            _scheduler = PlatformSchedulers.ProjectScheduler;
        }

        public void SetSlowConnectionHandler(ISlowConnectionHandler handler)
        {
            _slowConnectionHandler = handler;
        }

        public void SetDefaultSlowConnectionHandler()
        {
            _slowConnectionHandler = new DefaultSlowConnectionHandler();
        }

        public void RemoveSlowConnectionHandler()
        {
            _slowConnectionHandler = null;
        }

        /// <summary>
        /// New values only affect timers started or fired afterwards. A keep timeout of 0 or less
        /// turns off automatic clearing, so slow ids stay until DisposeTimeoutChacker is called.
        /// </summary>
        public void SetTimeoutsInSeconds(int waitTimeoutInSeconds, int keepSlowConnectionStateTimeoutInSeconds)
        {
            _waitTimeoutInSeconds = waitTimeoutInSeconds;
            _keepSlowConnectionStateTimeoutInSeconds = keepSlowConnectionStateTimeoutInSeconds;
        }

        void IHttpConnectionCheckerForTest.SetCustomScheduler(IScheduler scheduler)
        {
            _scheduler = scheduler;
        }

        public int WaitForTimeout()
        {
            _requestCounter++;
            int reuestId = _requestCounter;


            IDisposable disposable = Observable.Timer(TimeSpan.FromSeconds(_waitTimeoutInSeconds), _scheduler)
                .Subscribe(x =>
                {
                    _foultRequestsIds.Add(reuestId);
                    // Force-notify pushes the count even when it is unchanged. For example, if
                    // requests 1 and 2 both time out the values are 1 then 2, and clearing 1 gives
                    // 1.
                    _slowConnectionCounter.SetValueAndForceNotify(_foultRequestsIds.Count);
                    Debug.Log($"[HttpConnectionChecker] ConnectionTimeout reuestId={reuestId} _foultRequestsIds.Count={_foultRequestsIds.Count}");

                    if (_keepSlowConnectionStateTimeoutInSeconds > 0)
                    {
                        Observable.Timer(TimeSpan.FromSeconds(_keepSlowConnectionStateTimeoutInSeconds))
                            .Subscribe(_ =>
                            {
                                Debug.Log("[HttpConnectionChecker] CancelByTimeout reuestId=" + reuestId);
                                DisposeTimeoutChacker(reuestId);
                            });
                    }

                    if (_slowConnectionHandler != null)
                    {
                        Debug.Log("[HttpConnectionChecker] TryShowAlert()");
                        _slowConnectionHandler.TryShowAlert();
                    }
                });

            _requestsListeners[reuestId] = disposable;
            return reuestId;
        }

        /// <summary>
        /// Stops the wait timer if it is still registered and drops the id from the slow list. The
        /// new count is pushed only when the id was in that list. Repeated calls for the same id
        /// change nothing further.
        /// </summary>
        public void DisposeTimeoutChacker(int requestId)
        {
            if (_requestsListeners.ContainsKey(requestId) && _requestsListeners[requestId] != null)
            {
                _requestsListeners[requestId].Dispose();
                _requestsListeners.Remove(requestId);
            }

            if (_foultRequestsIds.IndexOf(requestId) >= 0)
            {
                _foultRequestsIds.Remove(requestId);
                _slowConnectionCounter.SetValueAndForceNotify(_foultRequestsIds.Count);
            }

            Debug.Log($"[HttpConnectionChecker]  DisposeTimeoutChacker requestId={requestId}_foultRequestsIds.Value={_foultRequestsIds.Count}");
        }
    }


    public class DefaultSlowConnectionHandler : ISlowConnectionHandler
    {
        private bool _isAlertShowing = false;

        public DefaultSlowConnectionHandler()
        {
        }

        /// <summary>
        /// The flag is set before the popup and cleared only by the callback passed to
        /// SystemPopup.Alert, so repeated timeouts don't stack popups.
        /// </summary>
        public void TryShowAlert()
        {
            if (!_isAlertShowing)
            {
                Debug.Log("[DefaultSlowConnectionHandler] ShowAlert()");

                _isAlertShowing = true;
                SystemPopup.Alert("Slow Internet Connection", "Fix connection issues and reload game", "Try again", () => _isAlertShowing = false);
            }
        }
    }
}
