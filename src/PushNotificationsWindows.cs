using UnityEngine;
using Assets.Platform.WebApi;

#if WINDOWS10
using Pushwoosh.Internal;
using Pushwoosh.Windows.Internal;
#endif
public class PushNotificationsWindows : Pushwoosh { }
