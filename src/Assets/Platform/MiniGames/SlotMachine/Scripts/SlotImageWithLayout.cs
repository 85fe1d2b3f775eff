/*
 * Exposes a UI Image's sprite as a component property, forwarding both reads and writes to the
 * image.
 */
using UnityEngine;

namespace Assets.Platform.MiniGames.SlotMachine.Scripts
{
    public class SlotImageWithLayout : MonoBehaviour
    {
        public UnityEngine.UI.Image image;
        public UnityEngine.Sprite sprite
        {
            get { return image.sprite; }
            set { image.sprite = value; }
        }
    }
}
