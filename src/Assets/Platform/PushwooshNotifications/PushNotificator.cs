/*
 * Sets up push notifications through the Pushwoosh plugin and links them to the platform backend.
 * Initialize, the IInitializable entry point, starts the log history and then calls Init. Init
 * registers only when an application code and a GCM project number are both configured. A received
 * token marks the device registered and clears the badge; once the platform is ready, the token
 * goes to the server with the device identifier. Opened notifications are reported after the
 * platform is ready, and regaining focus clears the badge. Every step is logged and kept in
 * LogHistory.
 */
using System;
using UnityEngine;
using Assets.Platform.WebApi;
using Assets.Platform.WebApi.DTO;
using UniRx;
using Zenject;
using Newtonsoft.Json;
using System.Linq;
using Assets.Platform.WebApi.Core;

namespace Assets.Platform.PushwooshNotifications
{
	/// <summary>
	/// Shape of an opened notification's payload; userdata is read first, and u is used when
	/// userdata is null.
	/// </summary>
	public class PushwooshPayload
	{
		public string userdata { get; set; }
		public string u { get; set; }
	}

    public class PushNotificator : MonoBehaviour, IInitializable
    {
        private const float TIMEOUT = 5f;

        [Inject] private AuthService authService;
        [Inject] private PlatformUserService platformUserService;
        [Inject] private PlatformMain _platformMain;
		[Inject] private ReportingService _reportingService;

		private bool isRegistered;
		  
		  private string logHistory;

		public void Initialize()
        {
			logHistory = "[PushNotificator] LOG HISTORY:\n";

			Init();
        }

		public void Init()
        {
			DebugLog($"[PushNotificator] Init()");

            if (IsSettingsAvailable)
            {
                Pushwoosh.ApplicationCode = PushWooshAppSettings.ApplicationCode;
                Pushwoosh.GcmProjectNumber = PushWooshAppSettings.GcmProjectNumber;
                // The handlers are attached before RegisterForPushNotifications so that the
                // outcome of that call reaches them.
                Pushwoosh.Instance.OnRegisteredForPushNotifications += OnRegisteredForPushNotifications;
                Pushwoosh.Instance.OnFailedToRegisteredForPushNotifications += OnFailedToRegisteredForPushNotifications;
                Pushwoosh.Instance.OnPushNotificationsReceived += OnPushNotificationsReceived;
                Pushwoosh.Instance.RegisterForPushNotifications(); //Attemps to register device to C2DM/GCM service and receive push notification token


				DebugLog($"[PushNotificator] Init RegisterForPushNotifications ApplicationCode={PushWooshAppSettings.ApplicationCode} GcmProjectNumber={PushWooshAppSettings.GcmProjectNumber}");
			}
            else
            {
				DebugLog($"[PushNotificator] You should to configure Window/MIVENOR_Platform/PushWooshSettings. Otherwise pushwooh won't work!", isWarning:true);
            }
		}

        private void OnRegisteredForPushNotifications(string token)
        {
            if (!string.IsNullOrEmpty(token))
            {
				DebugLog($"[PushNotificator] Received token: \n{token}");
				// isRegistered gates the badge reset on focus.
				isRegistered = true;
                Pushwoosh.Instance.SetBadgeNumber(0); //Removing all icon badges, launc notification
                // PlatformReady is subscribed without First, so every true it emits sends the
                // token again; a false value sends nothing.
                _platformMain.PlatformReady.Subscribe(successed =>
                {
                    if (successed)
                    {
						DebugLog($"[PushNotificator] Send token to server: {token}");
						platformUserService.UpdateDevice(new DeviceInfo
						{
							DeviceIdentifier = SystemInfo.deviceUniqueIdentifier,
							DeviceToken = new DeviceToken
							{
								Enabled = true,
								Token = token
							}							
						}
						);
                    }
                });
            }
            else
            {
				DebugLog($"[PushNotificator] Received empty token!!!", isWarning: true);
                isRegistered = false;
            }
        }

        /// <summary>
        /// Both values must be non-empty; reading them loads the settings asset through
        /// PushWooshAppSettings.
        /// </summary>
        private bool IsSettingsAvailable
        {
            get
            {
                return !string.IsNullOrEmpty(PushWooshAppSettings.ApplicationCode) &&
                    !string.IsNullOrEmpty(PushWooshAppSettings.GcmProjectNumber);
            }
        }

        private void OnFailedToRegisteredForPushNotifications(string error)
        {
			DebugLog($"[PushNotificator] Error ocurred while registering to push notifications: \n{error}", isWarning:true);
		}
		  
        private void OnPushNotificationsReceived(string payload)
        {
			DebugLog($"[PushNotificator] Received push notificaiton: \n{payload}");
	        //A Notification was tapped and user was taken to the app. You can parse the userdata key from the payload and use it as you want in your code:

			_platformMain.PlatformReady.Where(x => x).First().Subscribe(x => 
			{
				string userData = string.Empty;
				try
				{				
					var payloadObj = JsonConvert.DeserializeObject<PushwooshPayload>(payload);
					// A missing userdata key falls back to u; if both are null, the report carries
					// null.
					userData = payloadObj.userdata ?? payloadObj.u;
				}
				catch
				{
					userData = payload;
				}

				_reportingService.Report(
					"notification/opened",
					new { Data = userData });
			});
		}

        private void OnApplicationFocus(bool isFocused)
        {
			DebugLog($"[PushNotificator] OnApplicationFocus: {isFocused}");
			if (isFocused)
            {
                // Badges are cleared on a focus gain only after a non-empty token was received.
                if (isRegistered)
                {
                    Pushwoosh.Instance.SetBadgeNumber(0);
                }
            }
        }

		private void DebugLog(string log, bool isWarning = false)
		{
			if (isWarning)
			{
				Debug.LogWarning(log);
			}
			else
			{
				Debug.Log(log.ToColorYellow());
			}
			// Warnings and plain messages are appended alike, so LogHistory only grows.
			logHistory += "\n" + log + "\n";   
		}

		public string LogHistory { get { return logHistory; } }
	}
}
