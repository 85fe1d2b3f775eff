/*
 * Pairs a user id string with that user's finish time as a long.
 */
namespace Core
{
    public class FinishedUser
    {
        public string userId;
        public long finishTime;
    }
}
