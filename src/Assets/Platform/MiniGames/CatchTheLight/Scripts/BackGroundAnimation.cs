/*
 * Keeps a background of particle squares lighting up one at random every half second for as long
 * as the object is enabled.
 */
using UnityEngine;

namespace Assets.Platform.MiniGames.CatchTheLight.Scripts
{
    public class BackGroundAnimation : MonoBehaviour
    {
        [SerializeField] private ParticleSystem[] squareParticles;

        private void OnEnable()
        {
            // Enabling every square first makes sure the randomly chosen one can play.
            foreach (ParticleSystem square in squareParticles)
            {
                square.gameObject.SetActive(true);
            }
            RunRandomLight();
        }
        
        private void RunRandomLight ()
        {
            // The next call is scheduled before this one plays, so a chain runs at 0.5 s intervals
            // until OnDisable cancels the tweens on this object.
            LeanTween.delayedCall (gameObject, 0.5f, RunRandomLight);
            // The integer overload excludes the upper bound, so any index from 0 to Length - 1 can
            // be picked.
            int num = Random.Range(0, squareParticles.Length);
            squareParticles[num].Play();
        }

        private void OnDisable()
        {
            LeanTween.cancel(gameObject);
            foreach (ParticleSystem square in squareParticles)
            {
                square.gameObject.SetActive(false);
            }
        }
    }

}
