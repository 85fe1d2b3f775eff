/*
 * Distinguishes two kinds of user action, Down and Up, inside this assembly.
 */
namespace Assets.Platform.UserActionRecorder.Scripts
{
    internal enum UserActionType
    {
        Down,
        Up,
    }
}
