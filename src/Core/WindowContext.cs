/*
 * Gives the game one entry point to the scene's PopUpWindow: plain and confirm popups, fixed quit
 * dialogs, and an inflated popup whose header and message come from getters. Init must run before
 * any other call, since it finds the window. Update calls the inflater every frame while the
 * politic is EveryUpdate, and hiding the window switches the politic to Manual.
 */
using UnityEngine;
using View;

namespace Core
{
    public class WindowContext : MonoBehaviour, IWindowContext, IContextComponent
    {
        private PopUpWindow window;

        private PopupInflater inflater;

        private UpdatePolitic inflaterUpdatePolitic;

        public void Init(ICoreProvider Core)
        {
            window = Core.Context.FindObjectOfType<PopUpWindow>();
        }

        public WindowBase ShowPopup(string title, string message, System.Action onOk)
        {
            return window.Show(title, message, onOk);
        }

        public WindowBase ShowPopup(string title, string message, System.Action onOk, System.Action onCancel)
        {
            return window.Show(title, message, onOk, onCancel);
        }

        public PopupInflater InflatePopup(
            System.Func<string> headerGetter, 
            System.Func<string> messageGetter,
            UpdatePolitic updatePolitic = UpdatePolitic.EveryUpdate)
        {
            inflaterUpdatePolitic = updatePolitic;
            // The window opens at once with the getters' current values. The handler added to
            // OnHide stops the per-frame updates when the window closes.
            window.Show(headerGetter.Invoke(), messageGetter.Invoke());
            window.OnHide += ProcessInflaterHide;
            
            inflater = new PopupInflater(window, headerGetter, messageGetter);
            return inflater;
        }

        public WindowBase ShowLobbyQuitPopup(System.Action onQuit, System.Action onCancel)
        {
            // The title contains a platform line break between its two parts.
            return ShowPopup("Do you" + System.Environment.NewLine + "want to quit?",
                "Current progress will be lost!", onQuit, onCancel);
        }

        public WindowBase ShowGameQuitPopup(System.Action onQuit, System.Action onCancel)
        {
            return ShowPopup("Quit", "Are you sure you want to quit?", onQuit, onCancel);
        }

        private void ProcessInflaterHide()
        {
            if (inflater != null)
            {
                // The inflater is kept and only its update politic changes, so Update stops
                // calling it.
                inflaterUpdatePolitic = UpdatePolitic.Manual;
            }
        }

        private void Update()
        {
            if (inflater != null && inflaterUpdatePolitic == UpdatePolitic.EveryUpdate)
            {
                inflater.Update();
            }
        }
    }
}
