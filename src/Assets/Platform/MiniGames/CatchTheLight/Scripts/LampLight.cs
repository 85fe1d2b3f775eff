/*
 * Draws one lamp of the streak. Activate simply shows or hides its light image. Hit plays two glow
 * particle systems and runs a short blink sequence on the light.
 */
using UnityEngine;
using UnityEngine.UI;
using Random = UnityEngine.Random;

namespace Assets.Platform.MiniGames.CatchTheLight.Scripts
{
    public class LampLight : MonoBehaviour
    {
        [SerializeField] private GameObject lightImage;
        [SerializeField] private ParticleSystem glow1;
        [SerializeField] private ParticleSystem glow2;

        private LTDescr currTweenID;

        // Use this for initialization
        private void Start()
        {
            // A zero-duration alpha tween hides the light as soon as the lamp starts.
            LeanTween.alpha(lightImage, 0f, 0f);
        }

        public void Activate(bool isActive, float speedKoef)
        {
            // The image alpha is set directly, with no tween, so the lamp switches instantly as
            // the streak steps past it.
            lightImage.GetComponent<Image>().color = new Color(1, 1, 1, isActive ? 1 : 0);
        }

        public void Hit()
        {
            glow1.Play();
            glow2.Play();

            // Tweens already running on the light are cancelled first, so a new hit is not mixed
            // with an earlier blink.
            LeanTween.cancel(lightImage);
            LeanTween.alpha(lightImage.GetComponent<RectTransform>(), 1f, 0f);
            // Sequence: full alpha at once, a 0.1 s fade out after a 0.2 s delay, then a 0.12 s
            // fade back in repeated three times, with children included through setRecursive.
            LeanTween.alpha(lightImage.GetComponent<RectTransform>(), 0f, 0.1f)
                .setDelay(0.2f).setOnComplete(() =>
                {
                    LeanTween.alpha(lightImage.GetComponent<RectTransform>(), 1f, 0.12f)
                        .setRecursive(true).setRepeat(3);
                });
        }
    }
}
