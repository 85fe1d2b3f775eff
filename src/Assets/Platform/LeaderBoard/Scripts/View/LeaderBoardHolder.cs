/*
 * Shows the leaderboard's top list and its win/lose popup in response to events raised by the
 * injected LeaderBoard. Start subscribes to the top-list and win-popup events. The win event sets
 * a pending flag, and DisplayPopup opens the popup only when that flag and
 * needToDisplayWinLostPopup are both set, then clears the flag so one event opens the popup once.
 * Opening wires the collect button to OnCollectButtonPressed, which may post a feed share,
 * collects the prize and closes. Closing animates the popup out and then asks listeners to hide
 * the dim layer through OnNeedShowHideDimmLayer.
 */
namespace Assets.Platform.LeaderBoard.Scripts.View
{
    using System;
    using UnityEngine;
    using UnityEngine.UI;
    using Zenject;
    using RenbeVik.InfinityScrollView;
    using Assets.Platform.SimpleSound.Scripts;
    using Assets.Platform.Facebook.Scripts;

    public class LeaderBoardHolder : MonoBehaviour
    {
        [Inject] private LeaderBoard leaderBoard;
        [SerializeField] private TopListView topList;
        [SerializeField] private GameObject winLostPopup;
        [SerializeField] private bool needToDisplayWinLostPopup = true;
        [SerializeField] private Button closeWinLosePopup;
        [SerializeField] private Button collectPrizeWinLosePopup;
        /// <summary>
        /// Set to true by the win-popup event and cleared once the popup is shown, so a later
        /// ShowPopup does nothing until another win event arrives.
        /// </summary>
        [SerializeField] private bool haveInfoToDisplayWinLostPopup;
        [SerializeField] private Toggle _bragAboutWinToggle;
        [Inject] private SimpleSoundHelper simpleSoundHelper;
        [Inject] private FaceBook _facebook;

        /// <summary>
        /// Raised with true when the popup opens and with false after its close animation finishes;
        /// listeners use it to show or hide a dim layer behind the popup.
        /// </summary>
        public event Action<bool> OnNeedShowHideDimmLayer;

        private void Start()
        {
            leaderBoard.OnNeedShowTopListEvent += Instance_OnNeedShowTopListEventHandler;
            leaderBoard.OnNeedShowWinPopupEvent += Instance_OnNeedShowWinPopupEventHandler;
            if (closeWinLosePopup != null)
                closeWinLosePopup.onClick.AddListener(OnCloseWinLostPopup);
        }

        private void OnCollectButtonPressed()
        {
            if (_bragAboutWinToggle != null && _bragAboutWinToggle.isOn)
            {
                _facebook.FeedShare();
            }
            simpleSoundHelper.PlayCollectCoinsBonus();
            // Disabling close and removing the collect listeners before CollectWinPrize stops a
            // second tap from collecting again while the close animation runs; DisplayPopup
            // restores both the next time the popup opens.
            if (closeWinLosePopup != null)
                closeWinLosePopup.interactable = false;
            if (collectPrizeWinLosePopup != null)
                collectPrizeWinLosePopup.onClick.RemoveAllListeners();
            leaderBoard.CollectWinPrize();
            OnCloseWinLostPopup();
        }

        public void OnCloseWinLostPopup()
        {
            simpleSoundHelper.PlayButtonTap();
            simpleSoundHelper.PlayButtonTap(1.0f);
            // The dim layer is hidden only in the animation's completion callback, so it stays
            // visible until the popup has finished disappearing.
            winLostPopup.GetComponent<Common.PopupGenericAnimation>().DisableWithAnimation(() =>{
                if (OnNeedShowHideDimmLayer != null)
                    OnNeedShowHideDimmLayer(false);
            });
        }

        void Instance_OnNeedShowTopListEventHandler()
        {
            topList.gameObject.SetActive(true);
            // Places the list one of its own heights above local Y 0, which is where OnShowHide
            // animates it to when opening.
            topList.transform.localPosition = new Vector3(0, topList.GetComponent<RectTransform>().GetHeight(), 0);
            topList.OnShowHide();
        }

        private void DisplayPopup()
        {
            if (haveInfoToDisplayWinLostPopup && needToDisplayWinLostPopup)
            {
                winLostPopup.SetActive(true);
                if (closeWinLosePopup != null)
                    closeWinLosePopup.interactable = true;
                if (collectPrizeWinLosePopup != null)
                {
                    // Clearing the listeners before adding one leaves exactly one
                    // OnCollectButtonPressed listener, even when the popup is shown many times.
                    collectPrizeWinLosePopup.onClick.RemoveAllListeners();
                    collectPrizeWinLosePopup.onClick.AddListener(OnCollectButtonPressed);
                }
                if (OnNeedShowHideDimmLayer != null)
                    OnNeedShowHideDimmLayer(true);
                haveInfoToDisplayWinLostPopup = false;
            }
        }

        /// <summary>
        /// Shows a popup whose win event arrived while needToDisplayWinLostPopup was false; if no
        /// event is pending, it shows nothing.
        /// </summary>
        public void ShowPopup()
        {
            DisplayPopup();
        }

        /// <summary>
        /// Enables or disables showing the win/lose popup.
        /// </summary>
        public void SetWinLosePopupEnable(bool enable)
        {
            needToDisplayWinLostPopup = enable;
        }

        private void Instance_OnNeedShowWinPopupEventHandler()
        {
            haveInfoToDisplayWinLostPopup = true;
            DisplayPopup();
        }

        private void Update()
        {
            if (winLostPopup.activeInHierarchy && UnityEngine.Input.GetKeyDown(KeyCode.Escape))
                OnCloseWinLostPopup();
        }
    }
}
