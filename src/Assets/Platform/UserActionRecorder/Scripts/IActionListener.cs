/*
 * Declares an internal listener with a single parameterless Tick method.
 */
namespace Assets.Platform.UserActionRecorder.Scripts
{
    internal interface IActionListener
    {
        void Tick();
    }
}
