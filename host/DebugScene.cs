// The debug tools' part of the game's scenes (as the scene files would hold them): the DebugManager on the
// PlatformMain object, ahead of PlatformMain so that it reads the stored launch type before the app link
// arrives (the Facebook stand-in answers at once, where the SDK answers a frame later), the UI-dump bridge
// and the action recorder in the loader scene (both keep themselves across scene loads), and the
// debug-only buttons in the lobby, wired as their prefab wires them.
using Assets.Platform.DebugBridge;
using Assets.Platform.DebugMode;
using Assets.Platform.UserActionRecorder.Scripts;
using UnityEngine;
using UnityEngine.UI;
using View;

namespace Host
{
    public static class DebugScene
    {
        public static void AddToLoader(GameObject platform)
        {
            platform.AddComponent<DebugManager>();
            new GameObject("PlatformDebugBridge", typeof(PlatformDebugBridge), typeof(ActionRecorder));
        }

        public static void AddToLobby(GameObject lobby, ViewBase shownView)
        {
            var reset = Scenes.Ui("ResetButton", lobby.transform, typeof(Image), typeof(Button), typeof(ResetButton));
            reset.GetComponent<Button>().onClick.AddListener(reset.GetComponent<ResetButton>().DropState);
            var show = Scenes.Ui("ShowViewButton", lobby.transform, typeof(Image), typeof(Button), typeof(ShowViewButton));
            show.GetComponent<ShowViewButton>().View = shownView;
        }
    }
}
