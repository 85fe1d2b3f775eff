/*
 * Logs an event type and sends it to the Facebook SDK as an app event, using the enum member's
 * name as the event name.
 */
using Facebook.Unity;
using UnityEngine;


namespace Assets.Platform.Facebook.Scripts
{
    public class FacebookEventManager
    {
        public void LogEvent(FaceBookEventTypes eventType)
        {
            string eventStr = eventType.ToString();
            Debug.Log("[FacebookEventManager] LogEvent: " + eventStr);
            
            FB.LogAppEvent(eventStr);
        }
    }
}
