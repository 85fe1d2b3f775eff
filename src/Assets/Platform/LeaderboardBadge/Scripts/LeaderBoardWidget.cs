/*
 * Drives a leaderboard badge that shows one of three panels: a prompt to connect Facebook, the
 * player's place, or the time left in the contest. OnEnable subscribes to Facebook login and
 * logout events and to leaderboard updates, and each of them routes into UpdateWingetContent,
 * which chooses the active panel. Update swaps widgetState between place and timer every 10
 * seconds, or every 30 seconds when more than 96 hours remain, and then refreshes. When the
 * player's position changes from a known value, the content slides up, switches to the place panel
 * and slides back. The leaderboard buttons open the top list when the player is logged in,
 * otherwise the Facebook connect popup.
 */
using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using Zenject;
using Random = UnityEngine.Random;
using TextTools = Assets.Platform.Common.TextTools;

using FB = Facebook.Unity.FB;
using Assets.Platform.Facebook.Scripts;
using Assets.Platform.LeaderBoard.Scripts;
using Assets.Platform.LeaderboardsBadge.Scripts;
using Assets.Platform.WebApi.DTO;
using Assets.Platform.WebApi.Core;
using Object = UnityEngine.Object;
using Assets.Platform.SimpleSound.Scripts;

namespace Assets.Platform.LeaderboardBadge.Scripts
{
    public class LeaderBoardWidget : MonoBehaviour
    {
        #region Serialize Fields

        [SerializeField] GameObject widgetContent;
        [SerializeField] YouPlacePanel youPlacePanel;
        [SerializeField] Button[] leaderboardsButton;
        [SerializeField] TimerPanel timeLeftPanel;
        [SerializeField] GameObject connectToFBPanel;
        [SerializeField] Button connectToFBButton;

        #endregion Serialize Fields

        #region Privates

        /// <summary>
        /// Chooses the place or timer panel for timed contests. Update flips it, and the
        /// position-change animation resets it to place.
        /// </summary>
        EWidgetState widgetState = EWidgetState.place;
        /// <summary>
        /// Last rank written to the place panel. It stays 0 until the first refresh, so that first
        /// refresh sets the level without animating.
        /// </summary>
        int currentPosition;
        /// <summary>
        /// Rest position of the content. ChangeWidgetContentAnimatelyUpDown slides relative to it
        /// and returns to it.
        /// </summary>
        Vector3 widgetDefaultLocalPosition;
        [Inject] FaceBook facebook;
        [Inject] SimpleSoundHelper soundHelper;

        #endregion Privates

        #region Injects

        [Inject] Assets.Platform.LeaderBoard.Scripts.LeaderBoard leaderboard;

        #endregion Injects

        #region MonoBehaviours

        void Awake()
        {
        }

        void Start()
        {
            widgetDefaultLocalPosition = widgetContent.transform.localPosition;
        }

        void OnEnable()
        {
            // Starts on the connect panel. If the player is not logged in, the connect panel
            // simply stays up.
            youPlacePanel.gameObject.SetActive(false);
            timeLeftPanel.gameObject.SetActive(false);
            connectToFBPanel.SetActive(true);

            facebook.OnLoginSuccessEvent += Instance_OnFaceBookLoginSuccessEventHandler;
            facebook.OnLogoutSuccessEvent += Instance_OnFaceBookLogoutSuccessEventHandler;
            leaderboard.OnUpdatedEvent += Instance_OnUpdatedEventHandler;

            // Refreshes at once when already logged in, rather than waiting for the next login or
            // update event.
            if (facebook.IsLoggedIn)
            {
                UpdateWingetContent();
            }

            // Listeners are added on every enable. OnDisable clears them, so re-enabling does not
            // stack duplicate handlers.
            connectToFBButton.onClick.AddListener(ConnectToFacebookButtonClick);
            for (var i = 0; i < leaderboardsButton.Length; i++)
            {
                var button = leaderboardsButton[i];
                button.onClick.AddListener(OnLeaderBoardPress);
            }
        }

        void OnDisable()
        {
            facebook.OnLoginSuccessEvent -= Instance_OnFaceBookLoginSuccessEventHandler;
            facebook.OnLogoutSuccessEvent -= Instance_OnFaceBookLogoutSuccessEventHandler;
            leaderboard.OnUpdatedEvent -= Instance_OnUpdatedEventHandler;

            // Clears every listener on these buttons, which balances the AddListener calls in
            // OnEnable.
            connectToFBButton.onClick.RemoveAllListeners();
            for (var i = 0; i < leaderboardsButton.Length; i++)
            {
                var button = leaderboardsButton[i];
                button.onClick.RemoveAllListeners();
            }
        }

        void Instance_OnUpdatedEventHandler()
        {
            // Updates that arrive while no default leaderboard exists leave the panels as they
            // are.
            if (leaderboard.IsDefaultLeaderBoardAvailable)
            {
                UpdateWingetContent();
            }
        }

        /// <summary>
        /// Slides the content up 100 units over 0.5 s, runs the optional action at the top (null is
        /// allowed), then slides back over 0.5 s, so the swap happens out of its rest position.
        /// </summary>
        void ChangeWidgetContentAnimatelyUpDown(Action onUpStateAction)
        {
            LeanTween.moveLocalY(widgetContent.gameObject, widgetDefaultLocalPosition.y + 100f, 0.5f).setOnComplete(
                () =>
                {
                    if (onUpStateAction != null)
                    {
                        onUpStateAction();
                    }
                    LeanTween.moveLocalY(widgetContent.gameObject, widgetDefaultLocalPosition.y, 0.5f);
                }
            );
        }

        /// <summary>
        /// Seconds since the last place/timer swap.
        /// </summary>
        float secondAccumulatedBeforeUpdate;

        void Update()
        {
            if (leaderboard.IsDefaultLeaderBoardAvailable && facebook.IsLoggedIn)
            {
                secondAccumulatedBeforeUpdate += Time.deltaTime;
                float secondsLeft = leaderboard.DefaultLeaderBoardContestSecondsLeft;
                // A negative time left means no swaps.
                if (secondsLeft >= 0)
                {
                    int hoursLeft = (int)(secondsLeft / 3600);
                    // Example: 400000 s left gives 111 hours, which is above 96, so the swap comes
                    // every 30 s. 7200 s gives 2 hours, so the swap comes every 10 s.
                    if (secondAccumulatedBeforeUpdate > (hoursLeft > 96 ? 30 : 10))
                    {
                        secondAccumulatedBeforeUpdate = 0f;
                        widgetState =
                            widgetState == EWidgetState.place ? EWidgetState.timer : EWidgetState.place;
                        UpdateWingetContent();
                    }
                }
            }
            else
            {
                // Resetting here means the first swap comes one full interval after login and
                // leaderboard are both available.
                secondAccumulatedBeforeUpdate = 0f;
            }
        }

        #endregion MonoBehaviours

        #region Internals

        public void ConnectToFacebookButtonClick()
        {
            soundHelper.PlayButtonTap();
            facebook.ShowConnectToFaceBookPopup();
        }

        void Instance_OnFaceBookLoginSuccessEventHandler(global::Facebook.Unity.AccessToken accessToken)
        {
            UpdateWingetContent();
        }

        void Instance_OnFaceBookLogoutSuccessEventHandler()
        {
            UpdateWingetContent();
        }

        /// <summary>
        /// Logged out shows the connect panel. Logged in with no leaderboard hides the whole
        /// content. Otherwise it shows place or timer, then syncs the rank.
        /// </summary>
        void UpdateWingetContent()
        {
            Debug.Log(("[LeaderBoardWidget] UpdateWingetContent IsLoggedIn=" + facebook.IsLoggedIn + " LB=" + leaderboard.IsDefaultLeaderBoardAvailable).ToColorWhite());

            if (facebook.IsLoggedIn)
            {
                if (leaderboard.IsDefaultLeaderBoardAvailable)
                {
                    widgetContent.SetActive(true);
                    LeaderboardViewModel defaultLeaderBoard = leaderboard.DefaultLeaderBoard;
                    // All-time leaderboards have no deadline, so they always show the place panel
                    // whatever widgetState says.
                    if (defaultLeaderBoard.Period == Period.Ever ||
                        widgetState == EWidgetState.place)
                    {
                        // Panels toggle only when the target panel is not already active. Repeated
                        // refreshes therefore do not restart the timer through SetTimer.
                        if (!youPlacePanel.isActiveAndEnabled)
                        {
                            youPlacePanel.gameObject.SetActive(true);
                            timeLeftPanel.gameObject.SetActive(false);
                            connectToFBPanel.SetActive(false);
                        }
                    }
                    else
                    {
                        if (!timeLeftPanel.isActiveAndEnabled)
                        {
                            youPlacePanel.gameObject.SetActive(false);
                            timeLeftPanel.gameObject.SetActive(true);
                            connectToFBPanel.SetActive(false);
                            float secondsLeft = leaderboard.DefaultLeaderBoardContestSecondsLeft;
                            // Fractional seconds are truncated when the timer is seeded.
                            timeLeftPanel.SetTimer((int)secondsLeft);
                        }
                    }

                    // The rank is read even while the timer panel shows, so the place panel is
                    // current on the next swap.
                    int newPosition = defaultLeaderBoard.UserScore.Position;

                    Debug.Log($"<color=yellow>[LeaderBoardWidget] Updating... this.currentPosition={currentPosition} newPosition={newPosition}</color>");
                    // Example: a position going from 5 to 3 plays the animation and forces the
                    // place panel. The first refresh, with currentPosition at 0, sets 3 directly.
                    if (currentPosition > 0 && currentPosition != newPosition)
                    {
                        ChangeWidgetContentAnimatelyUpDown(() =>
                        {
                            youPlacePanel.gameObject.SetActive(true);
                            timeLeftPanel.gameObject.SetActive(false);
                            connectToFBPanel.SetActive(false);
                            youPlacePanel.SetLevel(newPosition);
                            widgetState = EWidgetState.place;
                        });
                        // Stored before the animation callback runs, so a refresh during the slide
                        // compares against the new rank and does not animate again.
                        currentPosition = newPosition;
                    }
                    else
                    {
                        youPlacePanel.SetLevel(newPosition);
                        currentPosition = newPosition;
                    }
                }
                else
                {
                    widgetContent.SetActive(false);
                }
            }
            else
            {
                connectToFBPanel.SetActive(true);
                youPlacePanel.gameObject.SetActive(false);
                timeLeftPanel.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Every button in leaderboardsButton is wired to this in OnEnable.
        /// </summary>
        public void OnLeaderBoardPress()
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

        #endregion Internals
    }
}
