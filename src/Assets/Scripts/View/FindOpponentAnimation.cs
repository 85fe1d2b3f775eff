/*
 * Plays a looping frame animation on the attached Image, showing the next sprite from the
 * serialized array each time accumulated frame time reaches a fixed period.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.View
{
    [RequireComponent(typeof(Image))]
    public class FindOpponentAnimation : MonoBehaviour
    {
        [SerializeField]
        private Sprite[] _frames;

        private float _time;
        private Image _image;
        private int _currentIndex;

        private float _interpolationPeriod = 0.07f; // seconds

        private void Awake()
        {
            _image = GetComponent<Image>();
        }

        private void Update()
        {
            _time += Time.deltaTime;

            if (_time >= _interpolationPeriod)
            {
                // Subtracting the period keeps the leftover time, so timing does not drift; after
                // a long stall only one frame advances per Update while the surplus is worked off.
                _time = _time - _interpolationPeriod;
                _image.sprite = _frames[_currentIndex];

                _currentIndex++;

                if (_currentIndex >= _frames.Length)
                {
                    _currentIndex = 0;
                }
            }
        }
    }
}
