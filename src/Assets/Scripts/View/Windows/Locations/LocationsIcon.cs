/*
 * One entry of the location scroll list. UpdateView fills it from a LocationItemInfo, hands the
 * same location to the embedded RewardsProgressView, and hides the prize and play label for
 * locations that are coming soon. Taps on the play button go to whatever Action SetClickListener
 * stored last. Locking and the unlock sequence drive an Animator; when the animator's object is
 * inactive, the trigger is also kept in _trigger and resent from OnEnable.
 */
using System;
using System.Linq;
using Assets.Platform.Common;
using Assets.Platform.WebApi.DTO;
using Assets.Scripts.Helpers;
using Assets.Scripts.Models.Lobby;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.View.Windows.Locations
{
    public class LocationsIcon : MonoBehaviour, IScrollItem<LocationItemInfo>
    {
        [SerializeField]
        private ButtonSelectLocation _playBtn;
        [SerializeField]
        private Image _backImage;
        [SerializeField]
        private Image _lockImage;
        [SerializeField]
        private Text _locationName;
        [SerializeField]
        private Text _locationPrize;
        [SerializeField]
        private Text _locationFee;
        [SerializeField]
        private Text _unlockLevel;
        [SerializeField]
        private GameObject _prizeInfoHolder;
        [SerializeField]
        private Assets.Platform.PlayerStats.Scripts.RewardsProgressView _rewardsProgress;
        [SerializeField]
        private Animator _locationAnimation;
        [SerializeField]
        private GameObject _lock;
        [SerializeField]
        private GameObject _unlock;

        private LocationItemInfo _data;
        private Action _onClick;
        private bool _isComingSoon;
        /// <summary>
        /// Trigger name waiting to be resent when the object is enabled again; null means nothing
        /// is pending.
        /// </summary>
        private string _trigger;

        private void Start()
        {
            _lockImage.gameObject.SetActive(false);
            _playBtn.GetComponent<Button>().onClick.AddListener(Listener_OnPointerUpHandler);
        }

        private void OnEnable()
        {
            // Replays a trigger that was set while inactive, then clears it so it fires only once.
            if (_trigger != null)
            {
                _locationAnimation.SetTrigger(_trigger);
            }
            _trigger = null;
        }

        private void Listener_OnPointerUpHandler()
        {
            _onClick?.Invoke();
        }

        public void UpdateView(LocationItemInfo location)
        {
            _data = location;

            SetIconBG(location.Inner);
            SetLocationName(location.Dto.Name);
            _rewardsProgress.SetLocationInfo(location);

            _isComingSoon = location.IsComingSoon();
            SetComingSoon(_isComingSoon);
            // Coming-soon locations stop here, so the unlock level, prize and fee keep whatever an
            // earlier UpdateView wrote.
            if (_isComingSoon)
            {
                return;
            }

            var reward = location.Dto.WinPrize.FirstOrDefault();
            var entranceFee = location.Dto.EntranceFee.FirstOrDefault();

            _unlockLevel.SetTextSafe(location.Dto.UnlockingLevel.ToString());
            // A missing prize or fee entry shows an empty text instead of a number.
            SetPrize(reward != null ? reward.Amount.LongToStr(transactionSplit: false) : string.Empty);
            SetFee(entranceFee != null ? entranceFee.Amount.LongToStr(transactionSplit: false) : string.Empty);
        }

        private void SetIconBG(Sprite sprite)
        {
            _backImage.sprite = sprite;
        }

        private void SetLocationName(string text)
        {
            _locationName.SetTextSafe(text);
        }

        private void SetPrize(string text)
        {
            _locationPrize.text = text;
        }

        private void SetFee(string text)
        {
            _locationFee.SetTextSafe(text);
        }

        public void SetIsInteractable(bool isInteractable)
        {
            _playBtn.GetComponent<Button>().interactable = isInteractable;
        }

        public string ItemId()
        {
            return _data.Dto.Id;
        }

        private void OnDestroy()
        {
            _onClick = null;
        }

        public void SetClickListener(Action onClick)
        {
            _onClick = onClick;
        }

        public void SetLocked(bool isLocked)
        {
            _playBtn.SetActiveSafe(!isLocked);
            if (isLocked)
            {
                _lock.SetActiveSafe(true);
                // Both flags are checked, because an object can be activeSelf yet inactive in the
                // hierarchy. The trigger is still sent now and is also stored for OnEnable.
                if (!_locationAnimation.gameObject.activeInHierarchy || !_locationAnimation.gameObject.activeSelf)
                {
                    _trigger = "idle";
                }
                _locationAnimation.SetTrigger("idle");
                return;
            }
            _lock.SetActiveSafe(false);
            // Unlocking drops any pending idle trigger so OnEnable will not replay it.
            _trigger = null;
        }

        private void SetComingSoon(bool isComingSoon)
        {
            _playBtn.GetComponentInChildren<Text>().gameObject.SetActive(!isComingSoon);
            var image = _playBtn.GetComponent<Image>();
            var color = image.color;
            // Only alpha changes here. A value of 0 hides the button graphic for coming-soon
            // locations, and its colour is kept for when alpha returns to 1.
            image.color = isComingSoon ? new Color(color.r, color.g, color.b, 0f) : new Color(color.r, color.g, color.b, 1f);
            if (_prizeInfoHolder != null)
            {
                _prizeInfoHolder.SetActive(!isComingSoon);
            }
        }

        /// <summary>
        /// Timeline: the lock is shown and the "unlock" trigger is sent at once, the unlock object
        /// appears after 3 seconds, and after 7 seconds both are hidden and onComplete runs.
        /// </summary>
        public void PlayUnlockAnimation(Action onComplete)
        {
            Observable.Timer(TimeSpan.FromSeconds(7)).Subscribe(_ =>
            {
                _lock.SetActiveSafe(false);
                _unlock.SetActiveSafe(false);
                onComplete.SafeInvoke();
            });

            Observable.Timer(TimeSpan.FromSeconds(3)).Subscribe(_ =>
            {
                _unlock.SetActiveSafe(true);
            });

            _lock.SetActiveSafe(true);
            _locationAnimation.SetTrigger("unlock");
        }
    }
}
