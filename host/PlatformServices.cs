// Unity's part for the platform services in the loader scene: the "PushWooshSettings" asset the game
// loads from Resources (stand-in application code and sender id), and the object holding AppsFlayerInit.
using Assets.Platform.PushwooshNotifications;
using UnityEngine;

namespace Host
{
    public static class PlatformServices
    {
        public static void Add()
        {
            var pushwoosh = new PushWooshAppSettings { name = "PushWooshSettings" };
            Scenes.Set(pushwoosh, "applicationCode", "STAND-IN-00000");
            Scenes.Set(pushwoosh, "gcmProjectNumber", "000000000000");
            Resources.Register("PushWooshSettings", pushwoosh);

            new GameObject("AppsFlayerInit").AddComponent<AppsFlayerInit>();
        }

    }
}
