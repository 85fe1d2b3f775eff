// Stand-in for the Pushwoosh push notification plugin: registration answers at once with a local device
// token through OnRegisteredForPushNotifications; SimulateNotificationOpened lets a test deliver an opened
// notification's payload through OnPushNotificationsReceived; ResetStandIn starts a new run of the app.
using System;

public class Pushwoosh
{
    private static Pushwoosh instance;

    public static string ApplicationCode { get; set; }
    public static string GcmProjectNumber { get; set; }

    public static Pushwoosh Instance => instance ?? (instance = new Pushwoosh());

    public event Action<string> OnRegisteredForPushNotifications;
    public event Action<string> OnFailedToRegisteredForPushNotifications;
    public event Action<string> OnPushNotificationsReceived;

    public string DeviceToken { get; } = Guid.NewGuid().ToString("N");

    public void RegisterForPushNotifications()
    {
        if (string.IsNullOrEmpty(ApplicationCode))
            OnFailedToRegisteredForPushNotifications?.Invoke("Pushwoosh ApplicationCode is not set");
        else
            OnRegisteredForPushNotifications?.Invoke(DeviceToken);
    }

    public void SetBadgeNumber(int number)
    {
    }

    // A new run of the app: the plugin's instance and the handlers attached to it are gone.
    public static void ResetStandIn()
    {
        instance = null;
    }

    public static void SimulateNotificationOpened(string payload)
    {
        Instance.OnPushNotificationsReceived?.Invoke(payload);
    }
}
