/*
 * Opens the leaderboard from a lobby button when the player is logged in to Facebook, and
 * otherwise asks the player to connect first. Zenject injects its three services, and a tap sound
 * plays on both paths.
 */
using Assets.Platform.Facebook.Scripts;
using Assets.Platform.LeaderBoard.Scripts;
using Assets.Platform.SimpleSound.Scripts;
using UnityEngine;
using Zenject;

namespace Assets.Scripts.View.Windows.Locations
{
    using UnityEngine.UI;

    public class LeaderboardButton : MonoBehaviour
    {
        private Button button;

        [Inject] private FaceBook facebook;
        [Inject] private SimpleSoundHelper soundHelper;
        [Inject] private LeaderBoard leaderboard;

        private void Awake()
        {
            // The Button is looked up on this same object, so this component must sit next to one.
            button = gameObject.GetComponent<Button>();
        }

        private void OnEnable()
        {
            // Added on enable and removed on disable, so re-enabling never stacks a second
            // handler. RemoveAllListeners clears only listeners added from code, not ones set in
            // the Inspector.
            button.onClick.AddListener(OnButtonClick);
        }

        private void OnDisable()
        {
            button.onClick.RemoveAllListeners();
        }

        private void OnButtonClick()
        {
            if (facebook.IsLoggedIn)
            {
                soundHelper.PlayButtonTap();
                leaderboard.ShowTopListPopup();
            }
            else
            {
                ConnectToFacebookButtonClick();
            }
        }

        private void ConnectToFacebookButtonClick()
        {
            soundHelper.PlayButtonTap();
            facebook.ShowConnectToFaceBookPopup();
        }
    }
}
