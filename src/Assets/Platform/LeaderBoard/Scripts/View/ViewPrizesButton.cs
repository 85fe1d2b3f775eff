/*
 * Drives the prize-table button. The button is interactable only when the default leaderboard's
 * Period is not Ever and it has prizes. Its face alternates between a contest countdown and the
 * view-prizes text. A leaderboard update resets the countdown from
 * DefaultLeaderBoardContestSecondsLeft. Update then counts down in steps of at least one second
 * while the timer is shown, and switches the face every 10 seconds, or every 30 when more than 96
 * hours remain. A disabled button, or an open prize table reported through
 * OnPrizeTableOpenedOrClos, keeps the timer shown.
 */
using Assets.Platform.Common;
using Assets.Platform.WebApi.DTO;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace Assets.Platform.LeaderBoard.Scripts.View
{
    public class ViewPrizesButton : MonoBehaviour
    {
        [Inject] private LeaderBoard leaderBoard;
        [SerializeField] private Text timerLabel;
        [SerializeField] private Text timerValue;
        [SerializeField] private Text viewPrizesText;

        private Button button;

        /// <summary>
        /// Once the value goes negative, Update stops counting and hides the timer, leaving the
        /// view-prizes text shown.
        /// </summary>
        private float secondsLeft = 0;
        private float secondAccumulatedBeforeChangeState = 0;
        private float secondAccumulatedBeforeTimerUpdate = 0;

        private bool isTimerVisible = false;
        private bool isPrizeTableOpened = false;

        void Start()
        {
            button = GetComponent<Button>();

            leaderBoard.OnUpdatedEvent += Instance_OnUpdatedEventHandler;

            Instance_OnUpdatedEventHandler();
        }

        private void Instance_OnUpdatedEventHandler()
        {
            if (leaderBoard.IsDefaultLeaderBoardAvailable)
            {
                SetTimer(leaderBoard.DefaultLeaderBoardContestSecondsLeft);
            }
        }

        private void Update()
        {
            if (leaderBoard.IsDefaultLeaderBoardAvailable && 
                leaderBoard.DefaultLeaderBoard.Period != Period.Ever && 
                leaderBoard.DefaultLeaderBoard.Prizes.Count > 0)
            {
                button.interactable = true;
            }
            else
            {
                button.interactable = false;
            }

            secondAccumulatedBeforeChangeState += Time.deltaTime;
            secondAccumulatedBeforeTimerUpdate += Time.deltaTime;

            if (secondsLeft >= 0)
            {
                // For example, 360000 seconds is 100 hours, which is above 96, so the face
                // switches every 30 seconds.
                int hours = (int)secondsLeft / 3600;
                if (secondAccumulatedBeforeChangeState >(hours > 96 ? 30 : 10))
                {
                    secondAccumulatedBeforeChangeState = 0;
                    isTimerVisible = !isTimerVisible;
                }
                // Forces the countdown to be shown whenever the button cannot open the table or
                // the table is already open.
                if (!button.interactable || isPrizeTableOpened)
                {
                    isTimerVisible = true;
                }

                // Time keeps accumulating while the timer is hidden and is subtracted in one step
                // when the timer shows again, so hiding loses no time: 25 hidden seconds lower
                // secondsLeft by about 25 at once.
                if (secondAccumulatedBeforeTimerUpdate > 1f && isTimerVisible)
                {
                    secondsLeft -= secondAccumulatedBeforeTimerUpdate;
                    secondAccumulatedBeforeTimerUpdate = 0;
                    timerValue.text = TextTools.SecondsToTime(secondsLeft);
                }

                ShowHideTimer(isTimerVisible);
            }
            else if (!viewPrizesText.gameObject.activeSelf)
            {
                ShowHideTimer(false);
            }
        }

        private void ShowHideTimer(bool isVisible)
        {
            timerLabel.gameObject.SetActive(isVisible);
            timerValue.gameObject.SetActive(isVisible);
            viewPrizesText.gameObject.SetActive(!isVisible);
        }

        private void SetTimer(float secondsLeft)
        {
            // Restarts the face-switch interval but not the accumulator for the countdown.
            secondAccumulatedBeforeChangeState = 0;
            this.secondsLeft = secondsLeft;
            timerValue.text = TextTools.SecondsToTime(this.secondsLeft);
        }

        public void OnPrizeTableOpenedOrClos(bool isOpened)
        {
            isPrizeTableOpened = isOpened;
        }
    }
}
