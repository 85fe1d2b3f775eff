/*
 * Card update kinds; IServerMultiplayerBridge.TryMakeMove defaults to Default.
 */
namespace Model
{
    public enum ECardUpdate
    {
        Default,
        ByJoker,
        Surprize
    }
}
