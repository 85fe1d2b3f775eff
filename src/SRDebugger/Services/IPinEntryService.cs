namespace SRDebugger.Services
{
    using System;
    using System.Collections.Generic;
    using UI.Controls;

    /// <summary>
    /// Only a bool reaches the consumer, and the entered digits are not passed. Cancelling also
    /// invokes the callback, so the callback firing does not by itself mean a pin was entered; only
    /// the bool should decide access.
    /// </summary>
    public delegate void PinEntryCompleteCallback(bool validPinEntered);

    /// <summary>
    /// Service for controlling the pin entry, which is used to prevent access to certain areas of the UI.
    /// </summary>
    public interface IPinEntryService
    {
        /// <summary>
        /// Gets a value indicating whether the pin keypad is showing
        /// </summary>
        bool IsShowingKeypad { get; }

        /// <summary>
        /// Show the pin entry screen. The consumer of this service is responsible for checking the result of the callback to determine
        /// if access should be granted.
        /// </summary>
        /// <param name="requiredPin">The currently required pin. This is passed to the callback for verification.</param>
        /// <param name="message">The message to display on the top of the screen</param>
        /// <param name="callback">The callback to invoke when the user has entered a pin.</param>
        /// <param name="allowCancel">Allow the user to cancel the pin entry? If so, <see cref="callback"/> will be called with the pin being empty.</param>
        void ShowPinEntry(IList<int> requiredPin, string message, PinEntryCompleteCallback callback,
            bool allowCancel = true);

        /// <summary>
        /// Show the pin entry screen. The consumer of this service is responsible for checking the result of the callback to determine
        /// if access should be granted.
        /// </summary>
        /// <param name="requiredPin">The currently required pin. This is passed to the callback for verification.</param>
        /// <param name="message">The message to display on the top of the screen</param>
        /// <param name="callback">The callback to invoke when the user has entered a pin.</param>
        /// <param name="blockInput">Should input be blocked while the keypad is being shown?</param>
        /// <param name="allowCancel">Allow the user to cancel the pin entry? If so, <see cref="callback"/> will be called with the pin being empty.</param>
        [Obsolete(
            "blockInput param is deprecated (and ignored), please use overload without it.", false)]
        void ShowPinEntry(IList<int> requiredPin, string message, PinEntryCompleteCallback callback, bool blockInput,
            bool allowCancel);
    }
}

namespace SRDebugger.UI.Controls
{
    using System.Collections.Generic;

    /// <summary>
    /// Callback used by <see cref="PinEntryControl.Show"/>. The user entered pin is passed in the result, if the call was cancelled by the user (did not press OK, failed) then
    /// the result will be null and didCancel will be true.
    /// </summary>
    public delegate void PinEntryControlCallback(IList<int> result, bool didCancel);
}
