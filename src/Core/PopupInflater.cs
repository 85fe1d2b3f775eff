/*
 * Keeps a popup window's header and message in step with two text providers. Each Update call
 * reads both getters again and passes the results to the window's SetHeader. Close hides the
 * window and stops any further updates.
 */
using System;

namespace Core
{
    public class PopupInflater
    {
        private readonly View.PopUpWindow window;
        private readonly Func<string> headerGetter;
        private readonly Func<string> messageGetter;
        public bool IsActive{get;private set;}

        public PopupInflater(View.PopUpWindow window, Func<string> headerGetter, Func<string> messageGetter)
        {
            IsActive = true;
            this.window = window;
            this.headerGetter = headerGetter;
            this.messageGetter = messageGetter;
        }

        public void Update()
        {
            if (IsActive)
            {
                this.window.SetHeader(headerGetter.Invoke(), messageGetter.Invoke());
            }
        }

        public void Close()
        {
            if (!IsActive)
            {
                return;
            }
            // The flag is cleared before hiding. A second Close, or any later Update, then does
            // nothing.
            IsActive = false;
            window.Hide();
        }
    }
}
