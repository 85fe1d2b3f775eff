/*
 * Names the four boosters: Hint, Joker, Magnet and Undo.
 */
namespace Model
{
    public enum BoosterType
    {
        Hint,
        Joker,
        Magnet,
        Undo
    }
}
