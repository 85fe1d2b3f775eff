/*
 * Contract for a mediator that shows and hides its view.
 */
namespace Assets.Platform.PlayerStats.Scripts
{
    public interface IPlayerStatsWindowMediatorBase
    {
        void ShowView();
        void HideView();
    }
}
