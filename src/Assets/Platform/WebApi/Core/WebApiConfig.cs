/*
 * Holds the API URLs for the current environment. The static constructor loads the JSON text asset
 * "webapi" from Resources, which has Dev and Prod entries, and starts with Prod as Instance.
 * SwitchToDev and SwitchToProd replace Instance from the same parsed data.
 */
using Newtonsoft.Json;
using System;
using UnityEngine;

namespace Assets.Platform.WebApi.Core
{
	public class WebApiConfig
    {
        static WebApiConfig()
        {
            Instance = LoadAppWebApi();
        }

        private static EnvironmentApiConfig environmentApiConfig;
        /// <summary>
        /// A missing or empty asset throws here, which surfaces as a TypeInitializationException on
        /// first use of WebApiConfig.
        /// </summary>
        private static WebApiConfig LoadAppWebApi()
        {
            var textFile = Resources.Load<TextAsset>("webapi");
            if (textFile == null)
            {
                Debug.LogError("Missing webapi.txt file");
                throw new System.IO.FileNotFoundException("webapi.txt");
            }

            if (string.IsNullOrEmpty(textFile.text))
            {
                Debug.LogError("webapi.config file is empty");
                throw new ApplicationException("webapi.txt is empty");
            }
            environmentApiConfig = JsonConvert.DeserializeObject<EnvironmentApiConfig>(textFile.text);
            return environmentApiConfig.Prod;
        }



        public WebApiConfig()
        {

        }

        public string IpUrl { get; set; }
        public string ApiUrl { get; set; }

        public static WebApiConfig Instance { get; private set; }

        /// <summary>
        /// An instance method that replaces the static Instance, called as
        /// WebApiConfig.Instance.SwitchToDev().
        /// </summary>
        public void SwitchToDev()
        {
            Instance = environmentApiConfig.Dev;
        }


        public void SwitchToProd()
        {
            Instance = environmentApiConfig.Prod;
        }
    }

    class EnvironmentApiConfig
    {
        public WebApiConfig Dev { get; set; }
        public WebApiConfig Prod { get; set; }

        public EnvironmentApiConfig()
        {

        }
    }
}
