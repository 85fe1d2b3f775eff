// Stand-in for the Mobile Native Popups plugin (MNP preloader, MobileNativeMessage, MobileNativeDialog):
// nothing is drawn. A popup stays in MNPopup.Open, with its buttons under the labels the game gave them,
// until one is pressed (the host's device does it for a typed label), which raises its OnComplete.
using System;
using System.Collections.Generic;

public static class MNP
{
    public static void ShowPreloader(string title, string message)
    {
    }

    public static void HidePreloader()
    {
    }
}

public enum MNDialogResult
{
    YES,
    NO
}

public abstract class MNPopup
{
    public static readonly List<MNPopup> Open = new List<MNPopup>();

    protected MNPopup(string title, string message, params string[] buttons)
    {
        Title = title;
        Message = message;
        Buttons = buttons;
        Open.Add(this);
    }

    public string Title { get; }
    public string Message { get; }
    public string[] Buttons { get; }

    // Presses the button with this label, as the player taps it: the popup closes and answers.
    public bool Press(string label)
    {
        int button = Array.IndexOf(Buttons, label);
        if (button < 0) return false;
        Open.Remove(this);
        Complete(button);
        return true;
    }

    protected abstract void Complete(int button);
}

public class MobileNativeMessage : MNPopup
{
    public MobileNativeMessage(string title, string message, string ok) : base(title, message, ok)
    {
    }

    public event Action OnComplete;

    protected override void Complete(int button) => OnComplete?.Invoke();
}

public class MobileNativeDialog : MNPopup
{
    public MobileNativeDialog(string title, string message, string yes, string no) : base(title, message, yes, no)
    {
    }

    public event Action<MNDialogResult> OnComplete;

    protected override void Complete(int button) => OnComplete?.Invoke(button == 0 ? MNDialogResult.YES : MNDialogResult.NO);
}
