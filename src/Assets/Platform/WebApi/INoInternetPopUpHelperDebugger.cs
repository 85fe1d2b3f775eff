/*
 * Exposes the title, message, button text and code of a no-internet popup.
 */
namespace Assets.Platform.WebApi
{
    public interface INoInternetPopUpHelperDebugger
    {
        string TitleText { get; }
        string MessageText { get; }
        string OkButtonText { get; }
        int Code { get; }
    }
}
