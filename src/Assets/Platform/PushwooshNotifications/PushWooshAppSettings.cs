/*
 * Reads the Pushwoosh application code and GCM project number from a ScriptableObject asset named
 * PushWooshSettings in a Resources folder. The asset is cached in a static field on first access.
 * If it can't be found, a fresh instance with neither value set is used and an error is logged, so
 * PushNotificator skips registration.
 */
using UnityEngine;

namespace Assets.Platform.PushwooshNotifications
{
    public class PushWooshAppSettings : ScriptableObject
    {
        private static PushWooshAppSettings instance;
        private static string pushWooshSettingsAssetName = "PushWooshSettings";

        [SerializeField] private string applicationCode;
        [SerializeField] private string gcmProjectNumber;

        public static string ApplicationCode
        {
            get
            {
                return Instance.applicationCode;
            }
        }

        public static string GcmProjectNumber
        {
            get
            {
                return Instance.gcmProjectNumber;
            }
        }

        private static PushWooshAppSettings Instance
        {
            get
            {
                if (instance == null)
                    instance = Resources.Load(pushWooshSettingsAssetName) as PushWooshAppSettings;

                if (instance == null)
                {
                    instance = new PushWooshAppSettings();
                    Debug.LogError("[PushWooshAppSettings] You should to configure Window/MIVENOR_Platform/PushWooshSettings. Otherwise pushwooh won't work!");
                }

                return instance;
            }
        }

    }

}
