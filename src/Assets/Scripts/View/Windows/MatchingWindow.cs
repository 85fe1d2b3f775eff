/*
 * Window shown while the game looks for an opponent at a location, holding both players' avatars
 * and names, the location icon, the entry price and the prize. It reports to its owner through
 * three events. onPlayBtnClicked fires one second after Show and again on each play tap,
 * onCancelBtnClicked fires on a cancel tap, and onRefuseAnimationFinished fires when the exit
 * animation started by that cancel ends. PlaySelectAnimation and PlayRefuseAnimation move, scale
 * and rotate the content and fade the dim, locking both buttons until the rotation tween finishes.
 */
using System;
using Assets.Platform.Common;
using Assets.Scripts.Models.Lobby;
using Assets.Scripts.View.Windows.Locations;
using Assets.Scripts.View.Windows.UserProfile;
using DG.Tweening;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using View;

namespace Assets.Scripts.View.Windows
{
    public class MatchingWindow : WindowBase
    {
        [SerializeField]
        private RectTransform content;
        [SerializeField]
        private Image dim;
        [SerializeField]
        private Text locationName;
        [SerializeField]
        private ButtonSelectLocation playBtn;
        [SerializeField]
        private MatchingUserInfo playerUserInfo;
        [SerializeField]
        private MatchingUserInfo opponentUserInfo;
        [SerializeField]
        private Sprite searchOpponentSprite;
        [SerializeField]
        private Image locationIcon;
        [SerializeField]
        private Text prize;
        [SerializeField]
        private Text description;
        [SerializeField]
        private Button cancelButton;

        public event Action onPlayBtnClicked;
        public event Action onCancelBtnClicked;
        public event Action onRefuseAnimationFinished;

        /// <summary>
        /// Resolved in Show; the button handlers registered in Awake use it to play the tap sound.
        /// </summary>
        private SimpleSoundHelperKS soundHelper;
        public void InvokeOnCancelBtnClicked()
        {
            onCancelBtnClicked?.Invoke();
        }

        /// <summary>
        /// Also false while a select or refuse animation runs, since both lock the cancel button.
        /// </summary>
        public bool IsCancelBtnInteractable
        {
            get
            {
                return cancelButton.interactable;
            }
        }

        private Model.UsersModel _usersModel;

        public override void Show(Action<GameObject, Action> transition = null)
        {
            base.Show();
            // The dim starts fully transparent so PlaySelectAnimation can fade it up to half
            // alpha.
            dim.color = new UnityEngine.Color(0, 0, 0, 0);

            soundHelper = SKLoaderInstaller.DiContainer.Resolve<SimpleSoundHelperKS>();
            var timer = Observable.Timer(TimeSpan.FromSeconds(1));
            // The play event is raised automatically after one second, without the tap sound the
            // button handler plays; the subscription is passed to DisposeAtDisable.
            DisposeAtDisable(timer.Subscribe(_ =>
            {
                onPlayBtnClicked?.Invoke();
            }));
        }

        void Awake()
        {
            playBtn.GetComponent<Button>().onClick.AddListener(() =>
            {
                soundHelper.PlayButtonTap();
                onPlayBtnClicked?.Invoke();
            });

            cancelButton.onClick.AddListener(OnCancelBtnClickedEventHandler);
        }

        void OnCancelBtnClickedEventHandler()
        {
            soundHelper.PlayButtonTap();
            onCancelBtnClicked?.Invoke();

            // Cancel listeners run before the exit animation starts, and onRefuseAnimationFinished
            // follows when its rotation completes.
            PlayRefuseAnimation(() => onRefuseAnimationFinished?.Invoke());
        }

        public void SetLocationName(string locName)
        {
            locationName.SetTextSafe(locName);
        }

        public void SetEntransFee(long value)
        {
            playBtn.title.text = "PRICE";
            // The long is widened to decimal for the LongToStr formatter.
            playBtn.value.text = ((decimal)value).LongToStr(transactionSplit: false);
        }

        public void SetPlayerIcon(string avatarId)
        {
            playerUserInfo.UpdateUserRingImage(avatarId);
        }

        public void SetPlayerFbImage(string url)
        {
            playerUserInfo.UpdateFbAvatar(url);
        }

        public void SetOpponentFbImage(string url, Action onReadyCallback = null)
        {
            opponentUserInfo.UpdateFbAvatar(url, onReadyCallback);
        }

        public void HideOpponentIcon()
        {
            opponentUserInfo.ResetAvatar();
        }

        public void SetOpponentIcon(string avatarId)
        {
            opponentUserInfo.UpdateUserRingImage(avatarId, false);
        }

        public void ShowOpponentSearchIcon()
        {
            opponentUserInfo.ResetAvatar();
            opponentUserInfo.StartSpinner();
        }

        public void HideOpponentSearchIcon()
        {
            opponentUserInfo.StopSpinner();
        }

        public void SetPlayerName(string name)
        {
            playerUserInfo.UpdateUserName(name);
        }

        public void SetOpponentName(string name)
        {
            opponentUserInfo.UpdateUserName(name);
        }

        public void SetPrize(long value)
        {
            prize.text = ((decimal)value).LongToStr(transactionSplit: false);
        }

        public void SetDescription(string value)
        {
            description.text = value;
        }

        public void SetPlayButtonInteractablity(bool isVisible)
        {
            playBtn.GetComponent<Button>().interactable = isVisible;
        }

        public void SetCancelButtonInteractablity(bool isVisible)
        {
            cancelButton.interactable = isVisible;
        }

        public void SetLocationPosition(int locationPosition)
        {
            // Positions with no asset entry leave the current icon as it is.
            var locationData = LocationsAssetConfig.Instance.LocationAssetsByPosition(locationPosition);
            if (locationData != null)
            {
                locationIcon.SetImageSafe(locationData.icon);   
            }
        }

        public void PlaySelectAnimation(Action callback)
        {
            // The content starts edge-on at -90, and rotating by +90 turns it face-on at 0, over
            // the same duration as the scroller's flip. The scale to 1.15 and the move to y 165
            // take half that time.
            content.localEulerAngles = new Vector3(0, -90f, 0);

            var playButton = playBtn.GetComponent<Button>();
            playButton.interactable = false;
            cancelButton.interactable = false;

            LeanTween.alpha(dim.GetComponent<RectTransform>(), .5f, LocationsScroller.LOCATION_VFX_TRANSITION_TIME);
            LeanTween.scale(content.GetComponent<RectTransform>(), new Vector3(1.15f, 1.15f, 1), LocationsScroller.LOCATION_VFX_TRANSITION_TIME / 2f);
            LeanTween.moveLocalY(content.gameObject, 165, LocationsScroller.LOCATION_VFX_TRANSITION_TIME / 2f);
            LeanTween.rotateAroundLocal(content, Vector3.up, 90f, LocationsScroller.LOCATION_VFX_TRANSITION_TIME).setEase(LeanTweenType.easeOutBack).setOnComplete(() =>
            {
                playButton.interactable = true;
                cancelButton.interactable = true;
                callback?.Invoke();
            });
        }

        public void PlayRefuseAnimation(Action callback)
        {
            // Reverses the select animation: the content turns from face-on at 0 back to edge-on
            // at -90, the scale returns to 1, y returns to 115 and the dim fades out, all over the
            // full duration.
            content.localEulerAngles = new Vector3(0f, 0f, 0f);

            var playButton = playBtn.GetComponent<Button>();
            playButton.interactable = false;
            cancelButton.interactable = false;

            LeanTween.alpha(dim.GetComponent<RectTransform>(), 0f, LocationsScroller.LOCATION_VFX_TRANSITION_TIME);
            LeanTween.scale(content.GetComponent<RectTransform>(), new Vector2(1f, 1f), LocationsScroller.LOCATION_VFX_TRANSITION_TIME);
            LeanTween.moveLocalY(content.gameObject, 115f, LocationsScroller.LOCATION_VFX_TRANSITION_TIME);
            LeanTween.rotateAroundLocal(content, Vector3.up, -90f, LocationsScroller.LOCATION_VFX_TRANSITION_TIME).setEase(LeanTweenType.easeInBack).setOnComplete(() =>
            {
                // Buttons are re-enabled at the end of the exit animation too, so a later Show
                // starts with working buttons.
                playButton.interactable = true;
                cancelButton.interactable = true;
                callback?.Invoke();
            });
        }

        public void PlayPlayButtonAnimation()
        {
            playBtn.PlayVfxAnimation();
        }
    }
}
