/*
 * Displays the player's leaderboard place as text.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Platform.LeaderboardsBadge.Scripts
{
    public class YouPlacePanel : MonoBehaviour
    {
        #region Serialize Fields

        [SerializeField] Text label;
        [SerializeField] Text value;

        #endregion

        #region MonoBehaviours

        void Start()
        {

        }

        void Update()
        {

        }

        #endregion

        public void SetLevel(int value)
        {
            // The text is rewritten only when the number changes.
            if (this.value.text != value.ToString())
            {
                this.value.text = value.ToString();
            }
        }
    }
}
