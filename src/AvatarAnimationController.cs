/*
 * Drives an Animator on the same GameObject through triggers for happy and sad reactions and a
 * forced return to idle, fetching and caching the Animator on first use.
 */
using UnityEngine;

public class AvatarAnimationController : MonoBehaviour
{
    private Animator _animator;
    
    private Animator animator => _animator ?? (_animator = GetComponent<Animator>());

    public void PlayHappyAnimation(bool stayHappy)
    {
        animator.SetTrigger("popOut");
        animator.SetTrigger("onExited");
        if (!stayHappy)
        {
            // Without stayHappy a third trigger is queued in the same call as the other two.
            animator.SetTrigger("bypassExited");
        }
    }
    
    public void PlaySadAnimation()
    {
        animator.SetTrigger("popOut");
        animator.SetTrigger("onSad");
    }
    
    public void ForceSetIdleAnimation()
    {
        // Rebind resets the state machine, then pending triggers are cleared so none queued
        // earlier fires after the forced idle.
        animator.Rebind();
        animator.ResetTrigger("popOut");
        animator.ResetTrigger("onSad");
        animator.ResetTrigger("onExited");
        animator.ResetTrigger("bypassExited");
        animator.SetTrigger("forceIdle");
    }
}
