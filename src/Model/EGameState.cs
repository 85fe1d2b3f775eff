/*
 * Game states, declared from Init through Lobby, FindRoom, GamePlay and GameResult.
 */
namespace Model
{
    public enum EGameState
    {
        Init,
        Lobby,
        FindRoom,
        GamePlay,
        GameResult
    }
}
