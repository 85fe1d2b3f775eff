/*
 * Pulses the player panel's glow: it starts the optional avatar particles, then fades the glow to
 * 1, down to 0.6, back to 1 and out to 0. The four steps take 0.25 + 0.2 + 0.2 + 0.15 = 0.8 s.
 */
using Assets.Scripts.Models.PetSelection;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace View
{
    public class ScoreOverlayFxView : ViewBase
    {
        [SerializeField]
        private Image playerPanelGlow;

        [SerializeField]
        private ParticleSystem avatarParticles;

        [Space(10)]
        private bool animationPlaying;

        public void StartAnimation(Vector3 endPos, PetAvatarInfo.AvatarType avatarType)
        {
            var sequence = DOTween.Sequence();
            // The particle system is optional; without it only the glow pulse plays.
            if (avatarParticles != null)
            {
                avatarParticles.Play();
            }
            sequence.Append(playerPanelGlow.DOFade(1, 0.25f)).
                     Append(playerPanelGlow.DOFade(0.6f, 0.2f)).
                     Append(playerPanelGlow.DOFade(1, 0.2f)).
                     Append(playerPanelGlow.DOFade(0, 0.15f)).
                     OnComplete(()=>
                     {
                         animationPlaying = false;
                     });
        }
    }
}
