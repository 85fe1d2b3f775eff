using UnityEngine;
using UnityEngine.UI;

namespace View
{
    public class CardsCountView : ViewBase
    {
        [SerializeField]
        private Text countTxt;

        /// <summary>
        /// Setting the count shows the view only while the count is above zero.
        /// </summary>
        public int count
        {
            set
            {
                countTxt.text = value.ToString();
                gameObject.SetActive(value > 0);
            }
        }
    }
}
