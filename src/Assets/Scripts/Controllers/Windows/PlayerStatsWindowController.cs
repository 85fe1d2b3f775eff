/*
 * Concrete player stats window controller that only passes its mediator to the base class.
 */
using Assets.Platform.PlayerStats.Scripts;

namespace Assets.Scripts.Controllers.Windows
{
    public class PlayerStatsWindowController : PlayerStatsWindowControllerBase
    {
        public PlayerStatsWindowController(IPlayerStatsWindowMediatorBase mediator) : base(mediator)
        {}
    }
}
