/*
 * Lifecycle values exposed by IAnimationStep.state: idle, started and completed.
 */
namespace Helper
{
    public enum AnimationState
    {
        idle,
        started,
        completed
    }
}
