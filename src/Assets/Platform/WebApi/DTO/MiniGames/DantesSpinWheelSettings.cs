/*
 * Settings for the Dantes spin wheel mini game: an enable flag, an unlock level, and slots that
 * reuse the spin wheel slot type.
 */
using Assets.Platform.MiniGames;

namespace Assets.Platform.WebApi.DTO.MiniGames
{
    public class DantesSpinWheelSettings : IMiniGameSettings
    {
        public bool Enabled { get; set; }

        /// <inheritdoc />
        public long UnlockLevel { get; set; }

        public SpinWheelSlot[] Slots { get; set; }
    }
}
