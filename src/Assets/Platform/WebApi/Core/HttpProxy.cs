/*
 * Sends GET and POST requests through UniRx ObservableWWW and returns observables of the converted
 * response. Each call registers with HttpConnectionChecker, applies a per-attempt timeout, and
 * retries failed attempts. It drops responses the ForceUpdateChecker flags and turns the body into
 * Unit, string, byte[] or a JSON-deserialized type. When retries run out, the error goes to
 * ConnectionManager with a delegate that repeats the call on the same Subject, so earlier
 * subscribers also get the repeated call's result. The default headers and the force-update flag
 * are static and shared by every instance.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UniRx;
using Newtonsoft.Json;
using System.Linq;
using Assets.Platform.ForceUpdate;

namespace Assets.Platform.WebApi.Core
{
    public class HttpProxy
    {
        /// <summary>
        /// Built on first use by ComputeHeaders and then returned, as the same dictionary, to every
        /// caller that passes no headers.
        /// </summary>
        private static Dictionary<string, string> _defaultHeaders;

        private ForceUpdateChecker _forceUpdateChecker;

        private HttpConnectionChecker _httpConnectionChecker;

        private ReportingService _reportingService;
        private ConnectionManager _connectionManager;

        private int _requestTimeoutSec = 60;

        /// <summary>
        /// Set once a failed WWW is judged to need a force update, and nothing here resets it.
        /// While it is true, final failures are not passed to ConnectionManager.
        /// </summary>
        private static bool _isNeedMandatoryForceUpdate = false;


        public HttpProxy(ConnectionManager connectionManager, ForceUpdateChecker forceUpdateChecker, ReportingService reportingService, HttpConnectionChecker httpConnectionChecker)
        {
            _forceUpdateChecker = forceUpdateChecker;
            _reportingService = reportingService;

            _connectionManager = connectionManager;
            _httpConnectionChecker = httpConnectionChecker;
        }

        #region GET

        /// <summary>
        /// Returns the subject at once. The request starts during this call rather than on
        /// subscription, and the subject only receives OnNext here, never completion. A passed sbj
        /// is reused so that repeated calls feed the same subscribers.
        /// </summary>
        public IObservable<TResponce> Get<TResponce>(string url, Dictionary<string, string> headers = null, Subject<TResponce> sbj = null)
        {
            // В случае если вернулся неудачный запрос в в повторную попытку передаем тот же обьект, что и всем остальным запросам
            var subj = sbj == null ? new Subject<TResponce>() : sbj;

            //Указываем что запрос был отправлен 
            int timeoutCheckerId = _httpConnectionChecker.WaitForTimeout();

            // Timeout sits before OnErrorRetry, so each resubscription is a fresh attempt with its
            // own 60-second limit. Retries are attempted with a count of 3 and a 3-second delay.
            ObservableWWW
                .GetWWW(url, ComputeHeaders(headers))
                .Timeout(TimeSpan.FromSeconds(_requestTimeoutSec))
                .OnErrorRetry((Exception exc) =>
                {
                    // The first failed attempt already stops slowness tracking for this call, so
                    // later retries no longer count toward SlowConnectionCounter.
                    _httpConnectionChecker.DisposeTimeoutChacker(timeoutCheckerId);
                    // Only a WWWErrorException carries a WWW to inspect. Timeouts and other errors
                    // leave the flag unchanged.
                    if (_isNeedMandatoryForceUpdate == false && exc is WWWErrorException)
                        _isNeedMandatoryForceUpdate = _forceUpdateChecker.IsNeedForceUpdate((exc as WWWErrorException).WWW);
                    Debug.LogError("GetWWW Exception url=" + url + " " + exc.ToString());
                }, 3, TimeSpan.FromSeconds(3))
                .Where(w => !_forceUpdateChecker.IsNeedForceUpdate(w))
                .Select(www =>
                {
                    // Responses the ForceUpdateChecker flags were filtered out just before this
                    // step, so for them the subject receives nothing.
                    TResponce result;
                    // Unit skips reading the body, and string and byte[] return it raw. Any other
                    // type is parsed as JSON, and a parse exception flows to the error handler
                    // below.
                    if (typeof(TResponce) == typeof(Unit))
                    {
                        result = (TResponce)(object)Unit.Default;
                    }
                    else if (typeof(TResponce) == typeof(string))
                    {
                        result = (TResponce)(object)www.text;
                    }
                    else if (typeof(TResponce) == typeof(byte[]))
                    {
                        result = (TResponce)(object)www.bytes;
                    }
                    else
                    {
                        result = JsonConvert.DeserializeObject<TResponce>(www.text);
                    }
                    // The timeout entry is cleared here only after a successful conversion.
                    _httpConnectionChecker.DisposeTimeoutChacker(timeoutCheckerId);
                    return result;
                })
                .Subscribe(response => {
                    subj.OnNext(response);
                }, err =>
                {
                    _httpConnectionChecker.DisposeTimeoutChacker(timeoutCheckerId);
                    if (!_isNeedMandatoryForceUpdate)
                    {
                        // ConnectionManager gets the subject plus a delegate that calls Get again
                        // with the same url, headers and subject. That call registers a fresh
                        // timeout id.
                        _connectionManager.NonifyAboutIssue(subj.AsUnitObservable(), () => Get(url, headers, subj), _reportingService, err);
                    }
                });

            return subj;
        }

        public IObservable<Unit> Get(string url, Dictionary<string, string> headers = null, Subject<Unit> sbj = null)
        {
            return Get<Unit>(url, headers, sbj);
        }
        #endregion

        #region POST
        /// <summary>
        /// Mirrors Get with data as the POST body. Its retry delegate reposts the same bytes on the
        /// same subject.
        /// </summary>
        public IObservable<TResponce> Post<TResponce>(string url, byte[] data, Dictionary<string, string> headers = null, Subject<TResponce> sbj = null)
        {
            // В случае если вернулся неудачный запрос в в повторную попытку передаем тот же обьект, что и всем остальным запросам
            var subj = sbj == null ? new Subject<TResponce>() : sbj;

            //Указываем что запрос был отправлен 
            int timeoutCheckerId = _httpConnectionChecker.WaitForTimeout();

            ObservableWWW
                .PostWWW(url, data, ComputeHeaders(headers))
                .Timeout(TimeSpan.FromSeconds(_requestTimeoutSec))
                .OnErrorRetry((Exception exc) =>
                {
                    _httpConnectionChecker.DisposeTimeoutChacker(timeoutCheckerId);
                    if (_isNeedMandatoryForceUpdate == false && exc is WWWErrorException)
                        _isNeedMandatoryForceUpdate = _forceUpdateChecker.IsNeedForceUpdate((exc as WWWErrorException).WWW);
                    Debug.LogError("PostWWW Exception url=" + url + " " + exc.ToString());
                }, 3, TimeSpan.FromSeconds(3))
                .Where(w => !_forceUpdateChecker.IsNeedForceUpdate(w))
                .Select(www =>
                {
                    TResponce result;
                    if (typeof(TResponce) == typeof(Unit))
                    {
                        // new Unit() equals Unit.Default, so this matches Get's Unit case.
                        result = (TResponce)(object)new Unit();
                    }
                    else
                    {
                        // Both text and bytes are read before the type check.
                        string text = www.text;
                        byte[] bytes = www.bytes;
                        if (typeof(TResponce) == typeof(string))
                            result = (TResponce)(object)text;
                        else if (typeof(TResponce) == typeof(byte[]))
                            result = (TResponce)(object)bytes;
                        else
                            result = JsonConvert.DeserializeObject<TResponce>(text);
                    }
                    _httpConnectionChecker.DisposeTimeoutChacker(timeoutCheckerId);
                    return result;
                })
                .Subscribe(resp => {
                    subj.OnNext(resp);
                }, err =>
                {
                    _httpConnectionChecker.DisposeTimeoutChacker(timeoutCheckerId);
                    if (!_isNeedMandatoryForceUpdate)
                    {                    
                        _connectionManager.NonifyAboutIssue(subj.AsUnitObservable(), () => Post(url, data, headers, subj), _reportingService, err);
                    }
            });
            return subj;
        }

        public IObservable<Unit> Post(string url, byte[] data, Dictionary<string, string> headers = null, Subject<Unit> sbj = null)
        {
            return Post<Unit>(url, data, headers, sbj);
        }
        #endregion

        /// <summary>
        /// With null headers it returns the shared defaults: JSON Content-Type and Accept plus
        /// client version and platform. A supplied dictionary is changed in place, with only
        /// Client-Version and Client-Platform added or overwritten. It therefore carries no
        /// Content-Type unless the caller set one.
        /// </summary>
        public static Dictionary<string, string> ComputeHeaders(Dictionary<string, string> headers)
        {
            if (headers == null)
            {
                if (_defaultHeaders == null)
                {
                    _defaultHeaders = new Dictionary<string, string>
                {
                    { "Content-Type", "application/json" },
                    { "Accept", "application/json" },
                    { "Client-Version", Application.version },
                    { "Client-Platform", Application.platform.ToString() },                                     
                };
                }

                return _defaultHeaders;
            }

            headers["Client-Version"] = Application.version;
            headers["Client-Platform"] = Application.platform.ToString();

            return headers;
        }
    }
}
