/*
 * Holds the title and value labels of a location-select button and plays its glow particles on
 * request; RequireComponent keeps a Button on the same object.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.View.Windows.Locations
{
    [RequireComponent(typeof(Button))]
    public class ButtonSelectLocation : MonoBehaviour
    {
        [SerializeField]
        private ParticleSystem GlowParticles;

        public Text title;
        public Text value;

        public void PlayVfxAnimation()
        {
            GlowParticles.Play();
        }
    }
}
