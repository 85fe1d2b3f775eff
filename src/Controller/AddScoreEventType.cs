/*
 * Names the events that add score, with two separate foundation-move variants.
 */
namespace Controller
{
    internal enum AddScoreEventType
    {
        OpenCard,
        MoveFromWaste,
        WinGame,
        MoveToFoundationFirst,
        MoveToFoundationSecond,
    }
}
