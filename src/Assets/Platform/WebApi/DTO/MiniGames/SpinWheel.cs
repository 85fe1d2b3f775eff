using Assets.Platform.MiniGames;

namespace Assets.Platform.WebApi.DTO.MiniGames
{
    /// <summary>
    /// Wheel configuration. Each slot's Probability is a chance from 0 to 1.
    /// </summary>
    public class SpinWheelSettings : IMiniGameSettings
    {
        public bool Enabled { get; set; }

        /// <inheritdoc />
        public long UnlockLevel { get; set; }

        /// <summary>
        /// The slots that make up the wheel.
        /// </summary>
        public SpinWheelSlot[] Slots { get; set; }
    }

    public class SpinWheelSlot
    {
        /// <summary>
        /// Count of currency in slot to win
        /// </summary>
        public decimal Amount { get; set; }

        /// <summary>
        /// Currency type in slot
        /// </summary>
        public string ItemId { get; set; }

        /// <summary>
        /// Chance to win, from 0 (0%) to 1 (100%)
        /// </summary>
        public float Probability { get; set; }
    }
}
