/*
 * Player statistics window. A listener fills it through setters for the equipped ring, leaderboard
 * rank, win ratio, win streak and list size. Its two buttons are forwarded as events. Choosing
 * ring selection first triggers the window's own close button, so closing runs before
 * OnRingSelectionClicked fires.
 */
using Assets.Scripts.Models.PetSelection;
using RenbeVik.InfinityScrollView;
using System;
using Assets.Platform.Common;
using Assets.Platform.PlayerStats.Scripts;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.View.Windows.PlayerStats
{
    public class PlayerStatsWindow : PlayerStatsWindowBase
    {
        [SerializeField] UserRingPicHolder _userRing;
        [SerializeField] Text _winRatioText;

        [SerializeField] Image _winRatioImage;
        [SerializeField] GameObject _leaderboardIcon;
        [SerializeField] Text _leaderboardText;
        [SerializeField] Button _connectLeaderboardButton;
        [SerializeField] Button _ringSelectionButton;
        [SerializeField] Text _winStreakText;
        [SerializeField] InfinityScrollView _scrollList;
        [SerializeField] Text _equipedRingNameText;

        public event EventHandler OnConnectToFBClicked;
        public event EventHandler OnRingSelectionClicked;

        protected override void Awake()
        {
            // Base setup runs first, then this window's own button listeners are attached.
            base.Awake();

            _connectLeaderboardButton.onClick.AddListener(OnConnectLeaderboardButtonClick);
            _ringSelectionButton.onClick.AddListener(OnRingSelectionButtonClick);
        }

        private void OnConnectLeaderboardButtonClick()
        {
            if (OnConnectToFBClicked != null) OnConnectToFBClicked.Invoke(this, EventArgs.Empty);
        }

        private void OnRingSelectionButtonClick()
        {
            // The close button's click handlers run before the ring selection event, so the
            // window's own closing happens first.
            if (_closeButton != null && _closeButton.onClick != null)
            {
                _closeButton.onClick.Invoke();
            }

            if (OnRingSelectionClicked != null) OnRingSelectionClicked.Invoke(this, EventArgs.Empty);
        }

        private void OnDestroy()
        {
            _connectLeaderboardButton.onClick.RemoveAllListeners();
            _ringSelectionButton.onClick.RemoveAllListeners();
        }

        public void SetRing(string ringId, string ringName)
        {
            _userRing.UpdateUserRingImage(ringId, PetAvatarInfo.AvatarState.Normal);
            // ringName must not be null, since it is upper-cased directly.
            _equipedRingNameText.text = ringName.ToUpper();
        }

        public void SetLeaderboardText(string rank, bool isFbButtonVisible = false)
        {
            _leaderboardText.text = rank;
            _connectLeaderboardButton.gameObject.SetActive(isFbButtonVisible);
            // The Facebook connect button and the leaderboard icon are mutually exclusive.
            _leaderboardIcon.gameObject.SetActive(!isFbButtonVisible);
        }

        public void SetupList(int count)
        {
            // The list is sized first and then reloaded, so rows are rebuilt for the new count.
            _scrollList.Setup(count, true);
            _scrollList.InternalReload(true);
        }

        /// <summary>
        /// Expects a fraction from 0 to 1. For example, 0.456 shows "46%" because format "0" rounds
        /// 45.6, and fills the image to 0.456.
        /// </summary>
        public void SetWinPercentage(float winPercentageValue_0_1)
        {
            _winRatioText.text = (winPercentageValue_0_1 * 100).ToString("0") + "%";
            _winRatioImage.fillAmount = winPercentageValue_0_1;
        }

        public void SetWinStreak(int winStreakValue)
        {
            _winStreakText.text = TextTools.LongToStr(winStreakValue, false);
        }
    }
}
