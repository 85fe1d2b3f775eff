using Assets.Platform.MiniGames;

namespace Assets.Platform.WebApi.DTO.MiniGames
{
    /// <summary>
    /// Slot machine configuration. Slots holds every symbol with its payouts.
    /// </summary>
    public class SlotMachineSettings : IMiniGameSettings
    {
        public bool Enabled { get; set; }

        /// <inheritdoc />
        public long UnlockLevel { get; set; }

        /// <summary>
        /// Each slot's Position identifies it on the reel.
        /// </summary>
        public SlotMachineSlot[] Slots { get; set; }
    }

    public class SlotMachineSlot
    {

        /// <summary>
        /// Place of this symbol on the reel.
        /// </summary>
        public int Position { get; set; }

        public string ImageId { get; set; }

        /// <summary>
        /// Win amount when the 3 slots are the same & same value
        /// </summary>
        public decimal ThreeMatches { get; set; }

        /// <summary>
        /// Win amount when the 3 slots are the the same type but not the same value
        /// </summary>
        public decimal TwoMatches { get; set; }

        /// <summary>
        /// Win amount when this slot is part of line.
        /// This amount will be presented to user when 
        /// slots nine and seven win
        /// and reel one position is this position.
        /// </summary>
        public decimal ReelOne { get; set; }

        /// <summary>
        /// Win amount when this slot is part of line.
        /// This amount will be presented to user when 
        /// slots nine and seven win
        /// and reel two position is this position.
        /// </summary>
        public decimal ReelTwo { get; set; }

        /// <summary>
        /// Win amount when this slot is part of line.
        /// This amount will be presented to user when 
        /// slots nine and seven win
        /// and reel three position is this position.
        /// </summary>
        public decimal ReelThree { get; set; }

        /// <summary>
        /// Marks a wild symbol.
        /// </summary>
        public bool IsWild { get; set; }
    }
}
