/*
 * Lobby screen view that exposes the location carousel, backgrounds, arrows, store, options,
 * profile and invite controls to outside code. Start turns each button click and carousel
 * notification into one of the public events, raising it only when something is subscribed. The
 * remaining members are thin setters that forward to child views such as LocationsScroller,
 * LevelBarView and PetSelectionWindow. Arrow visibility is kept in two flags, so switching the
 * scroller off and on later restores only the arrows that were meant to show.
 */
using System;
using Assets.Platform.Common;
using Assets.Platform.PlayerStats.Scripts;
using Assets.Scripts.Models.Lobby;
using Assets.Scripts.Models.PetSelection;
using Assets.Scripts.View.Windows.PetSelection;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using GraphicRaycaster = UnityEngine.UI.GraphicRaycaster;

namespace Assets.Scripts.View.Windows.Locations
{
#pragma warning disable 0618
    public class LobbyWindow : global::View.WindowBase
    {
        [SerializeField] private CanvasGroup locationsViewGroup;
        [SerializeField] private PetSelectionWindow petSelection;
        [SerializeField] private Text walletText;

        [SerializeField] private Image backImage;
        [SerializeField] private Image backTransitionImage;
        [SerializeField] private Button FBInviteButton;
        [SerializeField] private Button _inviteFriendsButton;
        [SerializeField] private Button buttonLeft;
        [SerializeField] private Button buttonRight;

        [SerializeField] private LocationsScroller locationsScroller;
        [SerializeField] private LobbyStoreButtonHolder storeButtonHolder;

        [SerializeField] private Button addCoinsButton;
        [SerializeField] private Button optionsButton;
        [SerializeField] private LeaderboardButton leaderboardButton;
        [SerializeField] private Button _userFbIcoWithRingButton;
        [SerializeField] private UserRingPicHolder userPicInfo;
        [SerializeField] private LevelBarView levelBar;
        [SerializeField] private PetBubblePopup petBubblePopup;
        [SerializeField] private PlayerFbIcon playerFbIcon;
        [SerializeField] private GameObject _fBJoinedFriendsView;
        [SerializeField] private TopIconHolder _topIconHolder;

        /// <summary>
        /// Last visibility requested through SetArrowButtonsVisibility; it is combined with the
        /// scroller state whenever the scroller is switched.
        /// </summary>
        private bool _isLeftBtnVisible;
        private bool _isRightBtnVisible;

        public event Action OnLeftBtnCliscked;
        public event Action OnRightBtnCliscked;
        public event Action OnStoreBtnCliscked;
        public event Action OnOptionsBtnCliscked;
        public event Action OnFbIcoWithRingButtonClicked;
        public event Action<int> OnCurrentLocationIndexChanged; 
        public event Action OnLocationClick;
        public event Action OnFBInviteButtonClicked;
        public event Action OnInviteFriendsButtonClicked;

        /// <summary>
        /// Write-only; sets the wallet label text directly.
        /// </summary>
        public string WalletText
        {
            set { walletText.text = value; }
        }

        public UserRingPicHolder UserPicInfo
        {
            get { return userPicInfo; }
        }

        private void Start()
        {
            _fBJoinedFriendsView.SetActive(true);
            petBubblePopup.Hide();
            // The carousel's own events are re-raised as this window's events, so callers need no
            // reference to LocationsScroller.
            locationsScroller.OnClick += () =>
            {
                if (OnLocationClick != null)
                    OnLocationClick();
            };
            locationsScroller.OnCurrentIndexChanged += x =>
            {
                if (OnCurrentLocationIndexChanged != null)
                    OnCurrentLocationIndexChanged(x);
            };

            buttonLeft.onClick.AddListener(() =>
            {
                if (OnLeftBtnCliscked != null)
                    OnLeftBtnCliscked();
            });

            buttonRight.onClick.AddListener(() =>
            {
                if (OnRightBtnCliscked != null)
                    OnRightBtnCliscked();
            });

            storeButtonHolder.StoreButton.onClick.AddListener(() =>
            {
                if (OnStoreBtnCliscked != null)
                    OnStoreBtnCliscked();
            });

            // The add-coins button raises the same event as the store button, so both reach
            // whatever handler subscribes to OnStoreBtnCliscked.
            addCoinsButton.onClick.AddListener(() =>
            {
                if (OnStoreBtnCliscked != null)
                    OnStoreBtnCliscked();
            });

            optionsButton.onClick.AddListener(() =>
            {
                if (OnOptionsBtnCliscked != null)
                    OnOptionsBtnCliscked();
            });

            _userFbIcoWithRingButton.onClick.AddListener(() =>
            {
                if (OnFbIcoWithRingButtonClicked != null)
                    OnFbIcoWithRingButtonClicked();
            });

            // FBInviteButton may be left unassigned; its listener is added only when it is
            // present.
            if (FBInviteButton != null)
                FBInviteButton.onClick.AddListener(() =>
                {
                    if (OnFBInviteButtonClicked != null)
                        OnFBInviteButtonClicked();
                });

            _inviteFriendsButton.onClick.AddListener(() =>
            {
                if (OnInviteFriendsButtonClicked != null)
                    OnInviteFriendsButtonClicked();
            });
        }

        /// <summary>
        /// Nearest carousel position as a float, passed through from the scroller for callers to
        /// observe.
        /// </summary>
        public IReadOnlyReactiveProperty<float> NearestIndex
        {
            get { return locationsScroller.NearestIndex; }
        }

        public void UpdateBonusNotification(bool enabled)
        {
            storeButtonHolder.ChangeBonusReadyState(enabled);
        }

        public void SetBackground(Sprite sprite)
        {
        }

        /// <summary>
        /// Two stacked images let callers cross-fade between the current and next location; for
        /// example, currAlpha 1 with nextAlpha 0 shows only the current background.
        /// </summary>
        public void SetBackground2(LocationItemInfo locCurr, float currAlpha, LocationItemInfo locNext,
            float nextAlpha)
        {
            backImage.sprite = locCurr.Background;
            backImage.color = new Color(1, 1, 1, currAlpha);

            backTransitionImage.sprite = locNext.Background;
            backTransitionImage.color = new Color(1, 1, 1, nextAlpha);
        }

        public void SetLocationScrollerVisibility(bool isVisible)
        {
            locationsScroller.gameObject.SetActive(isVisible);
        }

        public void ScrollLocationTo(int index, Action callBack = null)
        {
            locationsScroller.SnapToIndex(index, false, callBack);
        }

        /// <summary>
        /// Stores the requested arrow state as well as applying it, so later scroller switches can
        /// restore it.
        /// </summary>
        public void SetArrowButtonsVisibility(bool left, bool right)
        {
            _isLeftBtnVisible = left;
            _isRightBtnVisible = right;
            buttonLeft.gameObject.SetActive(left);
            buttonRight.gameObject.SetActive(right);
        }

        public void FloodFillLocationItems(System.Collections.Generic.List<LocationItemInfo> items)
        {
            locationsScroller.FloodFillChilds(items);
        }

        public void SwitchToPetSelection()
        {
            petSelection.Show();
        }

        public void HidePetSelection()
        {
            petSelection.Hide();
        }

        /// <summary>
        /// Uses activeSelf, so it reports the pet selection object's own flag even when a parent is
        /// inactive.
        /// </summary>
        public bool IsPetselectionShowing()
        {
            return petSelection.gameObject.activeSelf;
        }

        /// <summary>
        /// Each arrow shows only when the scroller is active and the arrow was requested visible.
        /// With left true and right false, passing false hides both, and passing true again brings
        /// back only the left arrow.
        /// </summary>
        public void SetLocationScrollerActive(bool isActive)
        {
            locationsScroller.GetComponent<ScrollRect>().enabled = isActive;
            locationsScroller.gameObject.SetActive(isActive);
            buttonLeft.gameObject.SetActive(isActive && _isLeftBtnVisible);
            buttonRight.gameObject.SetActive(isActive && _isRightBtnVisible);
        }

        /// <summary>
        /// Same arrow rule as above, but the scroller object stays active; only its ScrollRect
        /// dragging is switched.
        /// </summary>
        public void SetLocationScrollerInteractible(bool isInteractible)
        {
            locationsScroller.GetComponent<ScrollRect>().enabled = isInteractible;
            buttonLeft.gameObject.SetActive(isInteractible && _isLeftBtnVisible);
            buttonRight.gameObject.SetActive(isInteractible && _isRightBtnVisible);
        }

        public void SetScrolable(bool isActive)
        {
            // Turns off the GraphicRaycaster on this object, which stops all pointer input to the
            // window's UI, not only scrolling.
            gameObject.GetComponent<GraphicRaycaster>().enabled = isActive;
        }

        public void SetPlayerLevel(Platform.WebApi.DTO.UserLevelModel userLevelModel)
        {
            levelBar.UpdateUserLevelProgress(userLevelModel);
        }

        public LocationsIcon GetItemViewByIndex(int index)
        {
            return locationsScroller.GetItemViewById(index);
        }

        public void DbgPressPlay()
        {
        } 

        public void PlaySelectLocationAnimation(System.Action callBack)
        {
            locationsScroller.PlaySelectLocationAnimation(callBack);
        }

        public void PlayDeSelectLocationAnimation(System.Action callBack)
        {
            locationsScroller.PlayDeSelectLocationAnimation(callBack);
        }

        public void SetLobbyInteractible(bool isInteractible)
        {
            // Only the store, add-coins, options and profile buttons are switched; the arrows and
            // carousel are governed by the scroller methods.
            storeButtonHolder.StoreButton.interactable = isInteractible;
            addCoinsButton.interactable = isInteractible;
            optionsButton.interactable = isInteractible;
            _userFbIcoWithRingButton.interactable = isInteractible;
        }

        public void RestartShopButtonAnimation()
        {
            storeButtonHolder.RestartAnimation();
        }

        public void ShowPetBubble(string message)
        {
            petBubblePopup.Show();
            petBubblePopup.SetBubbleText(message);
        }

        public void UpdateUserAwatar(string avatarId)
        {
            UserPicInfo.UpdateUserRingImage(avatarId, PetAvatarInfo.AvatarState.Normal);
        }

        public void SetPlayerFbIcon(string userPicUrl)
        {
            // The player icon is optional; without it the URL is ignored.
            if (playerFbIcon != null)
            {
                playerFbIcon.SetUrl(userPicUrl);
            }
        }

        public void PlayUnlockAnimation(int index, Action onComplete)
        {
            var itemToUnlock = locationsScroller.GetItemViewById(index);
            // When no item view exists for the index, the callback runs at once so callers waiting
            // on it still go on.
            if (itemToUnlock == null)
            {
                onComplete.SafeInvoke();
                return;
            }

            itemToUnlock.PlayUnlockAnimation(onComplete);
        }

        public void UnlockLocationInstantly(int index)
        {
            var itemToUnlock = locationsScroller.GetItemViewById(index);
            // Without an item view for the index, nothing is changed.
            if (itemToUnlock == null)
            {
                return;
            }

            itemToUnlock.SetLocked(false);
        }

        public void UpdateLocationSet(GameObject locationAssetsSmallIcon)
        {
            // Uses Unity's object truth test, so a null or destroyed icon hides the holder instead
            // of showing it.
            if (locationAssetsSmallIcon)
            {
                _topIconHolder.Show(locationAssetsSmallIcon);
            }
            else
            {
                _topIconHolder.Hide();
            }
        }
    }
#pragma warning restore 0618
}
