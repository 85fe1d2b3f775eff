/*
 * Shows "ON" or "OFF" on a label to match the attached slider, reading values below 1 as off.
 * Awake sets the label for the initial value before it starts listening for changes.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Platform.InGameSettings.Scripts.View {
    [RequireComponent(typeof(Slider))]
    public class OnOffSwitcher : MonoBehaviour
    {
        [SerializeField]
        private Text label;

        private Slider slider;

        private void Awake() {
            if (slider == null) {
                slider = GetComponent<Slider>();
            }
            OnValueChanged(slider.value);
            slider.onValueChanged.AddListener(OnValueChanged);
        }

        void OnDestroy() {
            slider.onValueChanged.RemoveAllListeners();
        }

        public void OnValueChanged(float value)
        {
            if (value < 1) {
                label.text = "OFF";
            }
            else {
                label.text = "ON";
            }
        }
    }
}
