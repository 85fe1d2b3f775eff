/*
 * Pairs a user id with that user's game state.
 */
using Model;

namespace Core
{
    public class UserIdToGameState
    {
        public string UserId;
        public EGameState State;
    }
}
