/*
 * Each frame compares the slider's value, as text, with the displayed number. On a difference it
 * updates the number, writes value/100 to the model's volume, and below 1 swaps the number for the
 * silent image.
 */
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace Assets.Platform.InGameSettings.Scripts.View {
    [RequireComponent (typeof(Slider))]
    public class SoundVolumeSlider : MonoBehaviour
    {
        [SerializeField]
        private Image silentImage;

        [SerializeField]
        private Text txtValue;

        private Slider slider;

        [Inject]
        private InGameSettingsModel inGameSettings;

        #region MonoBehaviour

        void Start()
        {
            slider = this.GetComponent<Slider>();
        }

        void Update()
        {
            // slider is only set in Start, so nothing happens before then.
            if (slider)
                if (slider.value.ToString() != txtValue.text)
                    OnValueChanged();
        }
        #endregion MonoBehaviour

        #region CanvasEvents

        public void OnValueChanged()
        {
            if (txtValue != null && slider != null)
            {
                txtValue.text = slider.value.ToString();
                // A slider at 40 gives a volume of 0.4, which the model saves and broadcasts.
                inGameSettings.SoundVolume = slider.value / 100.0f;
                if (slider.value < 1)
                {
                    txtValue.gameObject.SetActive(false);
                    silentImage.gameObject.SetActive(true);
                }
                else
                {
                    txtValue.gameObject.SetActive(true);
                    silentImage.gameObject.SetActive(false);
                }
            }
        }
        #endregion CanvasEvents
    }
}
