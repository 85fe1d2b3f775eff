/*
 * Reports launch-tracking events to the server's reporting endpoint as POSTs that nobody waits on.
 * Each event merges the caller's data object, flattened to its public properties, with device and
 * app details and a first-run flag kept in PlayerPrefs. The result is sent as UTF-8 JSON.
 * SetLoadedComplete sets that flag, so later reports carry firstTimeRun false.
 */
using Assets.Platform.WebApi.Core;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Assets.Platform.WebApi
{
    public class EventData
    {
        public string EventName;

        public object Data;
    }

    public class LaunchTrackingService
    {
        /// <summary>
        /// The one shared instance; the private constructor keeps other code from creating more.
        /// </summary>
        public static LaunchTrackingService Instance = new LaunchTrackingService();

        private LaunchTrackingService()
        {
        }

        string eventPrefix = "launch_tracking/";

        public void Report(string name, object data = null)
        {
             // The WWW is neither stored nor awaited, so its response and any error are never
             // read.
             new WWW(Url, GetData(name, data), HttpProxy.ComputeHeaders(AuthData.AuthHeaders));
        }

        private byte[] GetData(string name, object data)
        {
            var dataDictionary = ToDictionary(data) ?? new Dictionary<string, object>();
            // Reads 0 until SetLoadedComplete stores 1, so every report before that sends
            // firstTimeRun true.
            bool firstTimeRun = PlayerPrefs.GetInt("is_loaded_completed", 0) == 0;
            // Add throws ArgumentException when the caller's data already has a property with one
            // of these names, such as os.
            dataDictionary.Add("firstTimeRun", firstTimeRun);
            dataDictionary.Add("deviceId", SystemInfo.deviceUniqueIdentifier);
            dataDictionary.Add("os", SystemInfo.operatingSystem);
            dataDictionary.Add("deviceModel", SystemInfo.deviceModel);
            dataDictionary.Add("AppVersion", Application.version);
            dataDictionary.Add("UnityVersion", Application.unityVersion);
            // The name gets the prefix, so Report("start") sends the event
            // "launch_tracking/start".
            var dataObject = new EventData() { EventName = eventPrefix + name, Data = dataDictionary };
            var dataString = JsonConvert.SerializeObject(dataObject);
            return System.Text.Encoding.UTF8.GetBytes(dataString);
        }

        public void SetLoadedComplete()
        {
            PlayerPrefs.SetInt("is_loaded_completed", 1);
        }

        private Dictionary<string, object> ToDictionary(object value)
        {
            if (value != null)
            {
                // Only public properties are read, not fields; new { step = 2 } becomes a map with
                // step set to 2.
                return value.GetType().GetProperties().ToDictionary(property => property.Name, property => property.GetValue(value, null));
            }

            return null;
        }

        string Url
        {
            get
            {
                return WebApiConfig.Instance.ApiUrl + "reporting/report";
            }
        }
    }
}
