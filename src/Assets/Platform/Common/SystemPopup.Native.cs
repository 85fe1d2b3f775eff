using System;

namespace Assets.Platform.Common
{
    /// <summary>
    /// The platform half of SystemPopup: the OS's own alert and yes/no dialog, through the native
    /// popups plug-in.
    /// </summary>
    public partial class SystemPopup
    {
        private static void ShowMobileNativeAlert(string title, string body, string button, Action callback)
        {
            var popup = new MobileNativeMessage(title, body, button);
            popup.OnComplete += () => callback.SafeInvoke();
        }

        private static void ShowMobileNativeDialog(string title, string body, string buttonYes, string buttonNo, Action callbackYes, Action callbackNo)
        {
            var dialog = new MobileNativeDialog(title, body, buttonYes, buttonNo);
            dialog.OnComplete += result => (result == MNDialogResult.YES ? callbackYes : callbackNo).SafeInvoke();
        }
    }
}
