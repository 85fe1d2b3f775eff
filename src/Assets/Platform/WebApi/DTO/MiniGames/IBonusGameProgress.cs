// ReSharper disable InconsistentNaming

namespace Assets.Platform.WebApi.DTO.MiniGames
{ 
    /// <summary>
    /// This interface should be implemented for reliable work with bonus games progress
    /// </summary>
    public interface IBonusGameProgress
    {
        /// <summary>
        /// Read-only here, so consumers cannot change the remaining round count through this
        /// interface.
        /// </summary>
        int RoundsLeft { get; }
        string TicketId { get; set; }
    }
}
