using UnityEngine;
using Assets.Platform.WebApi;

#if UNITY_IOS
using NotificationServices = UnityEngine.iOS.NotificationServices;
using NotificationType = UnityEngine.iOS.NotificationType;
#endif

public class PushNotificationsIOS : Pushwoosh { }
