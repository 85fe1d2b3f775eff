namespace Assets.Platform.WebApi.DTO.MiniGames
{
    /// <summary>
    /// TotalDroppedCoins is an int, while other coin totals in this namespace are long or decimal.
    /// </summary>
    public class MultiBonusData
    {
        /// <summary>
        /// Количество монет собранных из бонуса.
        /// </summary>
        public int TotalDroppedCoins { get; set; }
        /// <summary>
        /// Множитель бонусного приза.
        /// </summary>
        public double MultiBonus { get; set; }
    }
}
