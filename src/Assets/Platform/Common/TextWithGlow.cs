/*
 * Copies one string into every Text component under this object, so the main text and its glow
 * copies always match. When ScaleToPreferredWidth is positive, the object is shrunk uniformly so
 * that the main text's preferred width fits that limit. The shrink is measured from the scale the
 * object had before any text was set.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Platform.Common
{
    public class TextWithGlow : MonoBehaviour
    {
        [SerializeField] Text         MainTextField;
        public           float        ScaleToPreferredWidth = 0;
        private          Text[]       AllTextsFields;
        private          float        defaultScale;


        private void Awake()
        {
            // The text setter may run before Awake and may already have shrunk the object. Reading
            // the scale only while the array is still null keeps that shrunk scale from becoming
            // the default.
            if (AllTextsFields == null) {
                defaultScale = transform.localScale.x;
            }
            AllTextsFields = GetComponentsInChildren<Text>();
        }

        public string text {

            get { return MainTextField.text; }

            set {
                if (AllTextsFields == null) {
                    AllTextsFields = GetComponentsInChildren<Text>();
                    defaultScale = transform.localScale.x;
                }

                foreach (var textField in AllTextsFields) {
                    textField.text = value;
                }

                if (ScaleToPreferredWidth > 0)
                {
                    // For example, a limit of 200 with a preferred width of 400 gives 0.5, which
                    // halves the default scale. A preferred width of 0 gives infinity, which the
                    // cap below turns into 1.
                    float scale = ScaleToPreferredWidth / MainTextField.preferredWidth;
                    
                    if (scale > 1) {
                        scale = 1;
                    }

                    // Only x and y are scaled. z is always reset to 1.
                    transform.localScale = new Vector3(defaultScale * scale, defaultScale * scale, 1);
                }
            }
        }
    }
}
