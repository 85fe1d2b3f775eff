/*
 * Four standard suits plus a Surprise value, numbered from zero.
 */
namespace Model
{
    public enum CardSuits
    {
        Diamonds,
        Hearts,
        Spades,
        Clubs,
        Surprise
    }
}
