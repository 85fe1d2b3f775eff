/*
 * Moves to a position, fires the animator's "Show" trigger, and returns a one-second DOTween
 * sequence for callers to chain.
 */
using UnityEngine;
using DG.Tweening;

namespace View
{
    public class KingEffectView : ViewBase
    {
        private Animator animator;
        private CanvasGroup group;
        private Sequence sequence;
        
        private void Awake()
        {
            group = GetComponent<CanvasGroup> ();
            animator = GetComponent<Animator> ();
        }

        public Sequence AnimateKingEffect(Vector3 position)
        {
            transform.position = position;
            sequence = DOTween.Sequence();
            animator.SetTrigger("Show");
            var x = 0;
            // Tweens a local int from 0 to 1 over one second only to give the sequence a duration;
            // the value itself is never read.
            sequence.Append(DOTween.To(() => x, (newX) => x = newX, 1, 1.0f));
            return sequence;
        }

        protected virtual void ClenupEvents()
        {
            sequence.Kill();
        }
    }
}
