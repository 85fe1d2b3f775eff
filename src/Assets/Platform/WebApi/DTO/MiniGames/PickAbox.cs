using Assets.Platform.MiniGames;
using System;

namespace Assets.Platform.WebApi.DTO.MiniGames
{
    /// <summary>
    /// Each line holds a row of boxes. PickABox progress records one line id per round in
    /// LinesHistory.
    /// </summary>
    public class PickAboxSettings : IMiniGameSettings
    {
        /// <inheritdoc />
        public string Id { get; set; }
        public bool Enabled { get; set; }

        /// <inheritdoc />
        public long UnlockLevel { get; set; }

        /// <inheritdoc />
        public bool IsDefault { get; set; }

        public PickAboxSettingsLine[] Lines { get; set; }
    }

    /// <summary>
    /// One row of boxes to pick from.
    /// </summary>
    public class PickAboxSettingsLine
    {
        public PickAboxSettingsBox[] Boxes { get; set; }
    }

    /// <summary>
    /// Box data with chance to win it
    /// </summary>
    public class PickAboxSettingsBox
    {

        /// <summary>
        /// Count of currency in box to win
        /// </summary>
        public decimal Amount { get; set; }

        /// <summary>
        /// Min Amount of currency in box to win
        /// </summary>
        public decimal MinAmount { get; set; }

        /// <summary>
        /// Max Amount of currency in box to win
        /// </summary>
        public decimal MaxAmount { get; set; }

        /// <summary>
        /// Type of currency in box to win
        /// </summary>
        public string ItemId { get; set; }

        /// <summary>
        /// Chance to win, from 0 (0%) to 1 (100%)
        /// </summary>
        public float Probability { get; set; }
    }
}
