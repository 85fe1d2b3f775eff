/*
 * Tableau update kinds, Default or ByJoker; TryMakeMove uses Default unless told otherwise.
 */
namespace Model
{
    public enum ETableauUpdate
    {
        Default,
        ByJoker
    }
}
