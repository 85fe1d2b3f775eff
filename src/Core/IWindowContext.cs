/*
 * Shows popups, including lobby and game quit prompts, each returning the WindowBase that is
 * shown.
 */
using System;
using View;

namespace Core
{
    public enum UpdatePolitic
    {
        Manual, EveryUpdate
    }

    public interface IWindowContext : IContextComponent
    {
        WindowBase ShowPopup(string title, string message, Action onOk);
        WindowBase ShowPopup(string title, string message, Action onOk, Action onCancel);

        /// <summary>
        /// Takes getters rather than strings so header and message can be read again; the update
        /// policy defaults to EveryUpdate.
        /// </summary>
        PopupInflater InflatePopup(Func<string> headerGetter, Func<string> messageGetter, UpdatePolitic updatePolitic = UpdatePolitic.EveryUpdate);
        WindowBase ShowLobbyQuitPopup(Action onQuit, Action onCancel);
        WindowBase ShowGameQuitPopup(Action onQuit, Action onCancel);
    }
}
