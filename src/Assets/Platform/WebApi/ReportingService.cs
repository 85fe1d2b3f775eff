/*
 * Sends analytics events and crash reports to the web API as UTF-8 JSON posts with the auth
 * headers. Report(eventName, data) turns the data into a dictionary, stamps the Unity version on
 * it and pushes it into a subject that is built on first use. That subject groups events into
 * batches, and each non-empty batch goes to Report(object) as one request to reporting/reportMany.
 * The constructor hooks Unity's log callback, so every logged exception is posted at once through
 * CrashReport, with no batching.
 */
namespace Assets.Platform.WebApi
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reflection;
    using System.Text;
    
    using Newtonsoft.Json;
    
    using UniRx;
    
    using UnityEngine;
    
    using Assets.Platform.WebApi.Core;

    public class ReportingService
    {
        /// <summary>
        /// A batch is sent when 20 events have arrived or the 10-second window ends, whichever
        /// comes first: 25 events in two seconds go out as 20 at once, and the other 5 go out when
        /// a window closes.
        /// </summary>
        private readonly TimeSpan _sendInterval = TimeSpan.FromSeconds(10);

        private readonly int _maxBufferCount = 20;

        private Subject<EventData> _reportSubj;

        public ReportingService()
        {
            // Exceptions the scripts throw go out as crash reports.
            Application.logMessageReceived += (condition, stackTrace, type) =>
            {
                if (type == LogType.Exception)
                    CrashReport(new { Condition = condition, StackTrace = stackTrace });
            };
        }

        private Subject<EventData> ReportSubj
        {
            get
            {
                if (_reportSubj == null)
                {
                    _reportSubj = new Subject<EventData>();

                    _reportSubj.Buffer(_sendInterval, _maxBufferCount)
                    .Where(events => events.Any())
                    .Subscribe(events =>
                    {
                        Report(events);
                    });
                }
                return _reportSubj;
            }
        }
        public void Report(string eventName, object data = null)
        {
            // A dictionary argument is copied, so "UnityVersion" is set on the copy and the caller's
            // own dictionary is left as it was.
            var dictionaryData = ToDictionary(data) ?? new Dictionary<string, object>();
            // Overwrites any UnityVersion key the caller passed.
            dictionaryData["UnityVersion"] = Application.unityVersion;
            ReportSubj.OnNext(new EventData { EventName = eventName, Data = dictionaryData });            
        }

        private string Url
        {
            get
            {
                return WebApiConfig.Instance.ApiUrl + "reporting/reportMany";
            }
        }

        public void Report(object events)
        {
            var jsonStr = JsonConvert.SerializeObject(events);
            var bytes = Encoding.UTF8.GetBytes(jsonStr);
            var response = new WWW(Url, bytes, HttpProxy.ComputeHeaders(AuthData.AuthHeaders));

            // Results are only logged: a failed batch is not retried and its events are lost.
            response.ToObservable().Subscribe(unit =>
            {
            }, exception =>
            {
                Debug.LogError("Report response error == " + exception.Message);
            }, () =>
            {
                Debug.Log("Report response code == " + response.GetResponseCode());
            });
        }

        private Dictionary<string, object> ToDictionary(object value)
        {
            // A Dictionary<string, object> is copied. Any other non-null object, anonymous ones
            // included, is read through reflection, so new { Level = 3 } becomes a dictionary with
            // key Level and value 3. Null gives null, which Report replaces with an empty
            // dictionary.
            if (value is Dictionary<string, object>)
            {
                return new Dictionary<string, object>(value as Dictionary<string, object>);
            }
            if (value != null)
            {
                return value.GetType().GetProperties()
                    .ToDictionary(property => property.Name, property => property.GetValue(value, null));
            }
            return null;
        }

        public void CrashReport(object report)
        {
            var url     =   WebApiConfig.Instance.ApiUrl + "reporting/crashreport";
            var jsonStr =   JsonConvert.SerializeObject(report);
            var bytes   =   Encoding.UTF8.GetBytes(jsonStr);
            var response = new WWW(url, bytes, HttpProxy.ComputeHeaders(AuthData.AuthHeaders));

            response.ToObservable().Subscribe(unit => { }, exception =>
            {
                Debug.LogError("CrashReport response error == " + exception.Message);
            }, () =>
            {
                Debug.Log("CrashReport response code == " + response.GetResponseCode());
            });
        }
    }
}
