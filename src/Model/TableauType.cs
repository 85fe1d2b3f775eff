/*
 * Kinds of card pile: desk, selection, foundation, waste, stock and starter.
 */
namespace Model
{
    public enum TableauType
    {
        Desk,
        Selection,
        Foundation,
        Waste,
        Stock,
        Starter
    }
}
