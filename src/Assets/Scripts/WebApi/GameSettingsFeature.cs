/*
 * Settings feature keyed "game_settings", with these defaults: wait timeout 5, minimum and maximum
 * step delay both 1, one joker per game, and an EndGameTimer field initialised to 80.
 */
using Assets.Platform.WebApi.DTO;

namespace Assets.Scripts.WebApi
{
    public class GameSettingsFeature : BaseFeature
    {
        public int Bot0WaitTimeout { get; set; }
        public int EndGameTimer = 80;
        public int Bot0MinStepDelay { get; set; }
        public int Bot0MaxStepDelay { get; set; }
        public int MaxJokerAmountPerGame { get; set; }

        public GameSettingsFeature() : base("game_settings")
        {
            Bot0WaitTimeout = 5;
            Bot0MinStepDelay = 1;
            Bot0MaxStepDelay = 1;
            MaxJokerAmountPerGame = 1;
        }
    }
}
