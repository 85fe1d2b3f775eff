/*
 * Fades a magnet effect in and out through the CanvasGroup on the same object. Show activates the
 * object, fades in over 0.3 seconds, and only then fires the animator's "show" trigger and plays
 * the particles. Hide stops the particles at once and deactivates the object after fading out.
 */
using UnityEngine;
using DG.Tweening;

namespace View
{
    public class MagnetAnimated : MonoBehaviour
    {
        
        [SerializeField]
        private Animator animator;

        [SerializeField]
        private ParticleSystem particles;

        private Tween fade;
        private CanvasGroup group;

        /// <summary>
        /// Starts inactive. The CanvasGroup must be on this same object, because it is fetched with
        /// GetComponent.
        /// </summary>
        private void Awake()
        {
            gameObject.SetActive(false);
            group = GetComponent<CanvasGroup>();
        }

        public void Show()
        {
            gameObject.SetActive(true);

            if (fade != null)
            {
                fade.Kill();
            }

            fade = group.DOFade(1, .3f);
            fade.OnComplete(() =>
            {
                animator.SetTrigger("show");
                particles.Play();
            });

        }

        public void Hide()
        {

            particles.Stop();
            if (fade != null)
            {
                fade.Kill();
            }

            fade = group.DOFade(0, .3f);
            fade.OnComplete(() =>
            {
                gameObject.SetActive(false);
            });
        }
    }
}
