/*
 * Animates the game logo. On Start both light layers are hidden at once, then they pulse
 * alternately in a 0.6-second ping-pong loop, the second offset by 0.6 s. At the same time the
 * logo text fades towards 0.8 alpha and back over one second.
 */
using UnityEngine;

namespace Assets.Platform.MiniGames.CatchTheLight.Scripts
{
    public class GameLogo : MonoBehaviour
    {
        [SerializeField] private GameObject logo_bg;
        [SerializeField] private GameObject lights_1;
        [SerializeField] private GameObject lights_2;
        [SerializeField] private GameObject logo_text;

        void Start()
        {
            reset();
            play();
        }

        void reset()
        {
            LeanTween.alpha(lights_1.GetComponent<RectTransform>(),0f,0f);
            LeanTween.alpha(lights_2.GetComponent<RectTransform>(),0f,0f);
        }

        void play()
        {
            LeanTween.alpha(lights_1.GetComponent<RectTransform>(),1f,0.6f).setLoopPingPong();
            // The 0.6 s delay matches the pulse length, so the second light layer is at full alpha
            // while the first is faded out.
            LeanTween.alpha(lights_2.GetComponent<RectTransform>(),1f,0.6f).setDelay(.6f).setLoopPingPong();
            LeanTween.alpha(logo_text.GetComponent<RectTransform>(),.8f,1f).setLoopPingPong();
        }
    }
}
