using UnityEngine;
using UnityEngine.UI;

namespace View
{
    public class CardsCountView : ViewBase
    {
        [SerializeField]
        private Text countTxt;

        /// <summary>
        /// Setting the count hides the view; showing it is up to the caller.
        /// </summary>
        public int count
        {
            set
            {
                countTxt.text = value.ToString();
                gameObject.SetActive(false);
            }
        }
    }
}
