/*
 * Plays a card-opening flash at a world position. It starts the particles and fades the border
 * glow up, then down, 0.3 s each, and after completion moves the view to x = -500. ClenupEvents
 * zeroes the glow's alpha and completes any glow tweens.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

namespace View
{
    public class OpenCardVFXView : ViewBase
    {
        [SerializeField]
        private Image borderGlow;

        [SerializeField]
        private ParticleSystem glowParticles;

        public Sequence PlayAnimation(Vector3 position)
        {
            transform.position = position;
            glowParticles.Play();
            var sequence = DOTween.Sequence();
            sequence.Append(borderGlow.DOFade(1, 0.3f)).Append(borderGlow.DOFade(0, 0.3f)).OnComplete(() => {
                transform.position = new Vector3(-500, 0, 0);
                });
            return sequence;
        }

        public override void ClenupEvents()
        {
            base.ClenupEvents();
            borderGlow.color = new Color(borderGlow.color.r, borderGlow.color.g, borderGlow.color.b, 0);
            borderGlow.DOKill(true);
        }
    }
}
