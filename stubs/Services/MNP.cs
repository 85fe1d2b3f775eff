// Stand-in for the Mobile Native Popups plugin (MNP preloader, MobileNativeMessage, MobileNativeDialog):
// nothing is drawn. A popup stays in MNPopup.Open until a test answers it, which raises its OnComplete.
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

    protected MNPopup(string title, string message)
    {
        Title = title;
        Message = message;
        Open.Add(this);
    }

    public string Title { get; }
    public string Message { get; }
}

public class MobileNativeMessage : MNPopup
{
    public MobileNativeMessage(string title, string message, string ok) : base(title, message)
    {
    }

    public event Action OnComplete;

    public void Answer()
    {
        Open.Remove(this);
        OnComplete?.Invoke();
    }
}

public class MobileNativeDialog : MNPopup
{
    public MobileNativeDialog(string title, string message, string yes, string no) : base(title, message)
    {
    }

    public event Action<MNDialogResult> OnComplete;

    public void Answer(MNDialogResult result)
    {
        Open.Remove(this);
        OnComplete?.Invoke(result);
    }
}
