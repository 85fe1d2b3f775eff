/*
 * Thin controller that forwards show and hide requests to its mediator, which fills the view and
 * manages the user subscription.
 */
namespace Assets.Platform.PlayerStats.Scripts
{
    public class PlayerStatsWindowControllerBase
    {
        private IPlayerStatsWindowMediatorBase _mediator;

        public PlayerStatsWindowControllerBase(IPlayerStatsWindowMediatorBase mediator)
        {
            _mediator = mediator;
        }

        public void HideWindow()
        {
            _mediator.HideView();
        }

        public void ShowWindow()
        {
            _mediator.ShowView();
        }
    }
}
