/*
 * Alert and Dialog pass their arguments unchanged to ShowMobileNativeAlert and
 * ShowMobileNativeDialog. Those methods are declared in another part of this partial class, and
 * the callbacks are handed on to them as given.
 */
using System;

namespace Assets.Platform.Common
{
    public partial class SystemPopup
    {
        public static void Alert(string title, string body, string button, Action callback)
        {
            ShowMobileNativeAlert(title, body, button, callback);
        }

        public static void Dialog(string title, string body, string buttonYes, string buttonNo, Action callbackYes, Action callbackNo)
        {
            ShowMobileNativeDialog(title, body, buttonYes, buttonNo, callbackYes, callbackNo);
        }
    }
}
