/*
 * Results window shown after a match. ResetVisuals zeroes the labels and sets the reward bar from
 * the stored progress. PlayGameOverAnimationSequence then runs chained tweens: both scores count
 * up, then the prize, the level bar and the reward bar, and finally the buttons are re-enabled and
 * the ring-unlock window may open before onComplete. _previousRewardProgress carries reward
 * progress between matches; SetLocationRewardState seeds it. The sound and Facebook services are
 * resolved in OnEnable, and the button handlers wired in Awake depend on them.
 */
#pragma warning disable 0649
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using Facebook.Unity;
using FSG.MeshAnimator.ShaderAnimated.SpriteAnimator;
using TMPro;
using UniRx;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.UI;

using Assets.Platform.Facebook.Scripts;
using Assets.Platform.PlayerStats.Scripts;
using Assets.Scripts;
using Assets.Platform.WebApi.DTO;
using Assets.Platform.Common;
using Assets.Scripts.Models;
using Assets.Scripts.View.Windows;
using Assets.Scripts.View.Windows.GameResults;
using Assets.Scripts.View.Windows.UserProfile;
using Assets.Scripts.View;
using Assets.Scripts.View.Windows.Locations;

namespace View {
	public partial class GameResultWindow : WindowBase {
		/// <summary>
		/// Panel holding the results; it is hidden during the game-end animation and moved and
		/// rotated away on close.
		/// </summary>
		[SerializeField] private RectTransform content;
		[SerializeField] private Image dim;

		[SerializeField] private Button playAgainBtn;
		[SerializeField] private Button closeButton;

		[SerializeField] private ResultsUserInfo playerUserInfo;
        [SerializeField] private ResultsUserInfo opponentUserInfo;

        [SerializeField] private Text prize;

        [SerializeField] private LevelBarView levelBar;

        [SerializeField]
        private LevelUpWidget levelUpWidget;

        [SerializeField]
        private NewRingUnlockedWindow _newRingUnlockedWindow;

        [SerializeField] private GameObject winAnimation;

        [SerializeField]
        private GameObject loseAnimation;

        [SerializeField]
        private Toggle _fbShareToggle;

        [SerializeField]
        private TextMeshProUGUI _pointsReached;

        [SerializeField]
        private CanvasGroup _pointsHolder;

        [SerializeField]
        private Image _rewardProgress;

        [SerializeField]
        private GameObject _rewardProgressGreen;
        
        [SerializeField]
        private UserRingPicHolder _picHolder;

        [SerializeField]
        private Animation _levelUpAnimation;

        [SerializeField]
        private Animation _levelRewardAnimation;

        /// <summary>
        /// FIFO of pending animations. AddAnimation starts one only when nothing is running, and
        /// each animation must end by calling NextAnimation to advance.
        /// </summary>
        private Queue<Action> _sequence;

        /// <summary>
        /// Null means the queue is idle. NextAnimation resets it before dequeuing, so an empty
        /// queue leaves it null.
        /// </summary>
        private Action _currentAnimation;

        private SimpleSoundHelperKS _soundHelper;

        private FaceBook _faceBook;

        /// <summary>
        /// Reward progress from the previous result. It is the start point of the reward bar and
        /// the value compared with the new progress to detect an unlock, and it is overwritten at
        /// the end of each sequence.
        /// </summary>
        private int _previousRewardProgress;

	    private string _currLocationRewadrId;

	    private int _locationPositionId;

        /// <summary>
        /// Share toggle state remembered across disable cycles; it starts as true.
        /// </summary>
        private bool _fbTogglePreviousValue = true;


	    public event Action OnPlayBtnClicked;
        public event Action OnLobbyBtnClicked;
	    public event Action OnUnlockedRingClimed;

        /// <summary>
        /// Raises the lobby event directly, without the tap sound or the share step used by the
        /// close button.
        /// </summary>
        public void InvokeOnLobbyBtn()
	    {
	        if (OnLobbyBtnClicked != null)
	            OnLobbyBtnClicked();
	    }

		/// <summary>
		/// Both click handlers use _soundHelper and _faceBook, which are only set in OnEnable.
		/// </summary>
		private void Awake() {
			_sequence = new Queue<Action>();
			playAgainBtn.onClick.AddListener(() => {
				_soundHelper.PlayButtonTap();
				// The share result is ignored. The callback is handed to FeedShare when the toggle
				// is on, or called at once with null, and in both cases it plays the close
				// rotation before raising OnPlayBtnClicked.
				Action<IShareResult> fbShareCallback = (shareResult) => {
					PlayCloseRotationAnimation(() => {
						if (OnPlayBtnClicked != null) OnPlayBtnClicked();
					});
				};
				if (_fbShareToggle.isOn) _faceBook.FeedShare(fbShareCallback);
				else fbShareCallback(null);
			});
			closeButton.onClick.AddListener(() => {
				_soundHelper.PlayButtonTap();
				// Unlike play again, this path plays no rotation: it raises the lobby event and
				// then hides the level-up widget.
				Action<IShareResult> fbShareCallback = (shareResult) => {
					if (OnLobbyBtnClicked != null) OnLobbyBtnClicked();
					if (levelUpWidget != null) levelUpWidget.Hide();
				};
				if (_fbShareToggle.isOn) _faceBook.FeedShare(fbShareCallback);
				else fbShareCallback(null);
			});
			// Both widgets start hidden; ShowLevelUpWidget and the unlock branch of the game-over
			// sequence show them.
			levelUpWidget.gameObject.SetActive(false);
			_newRingUnlockedWindow.gameObject.SetActive(false);
		}

        public void ResetVisuals(int winningsForReward, UserLevelModel currentUserLevelModel, UserLevelModel beforeMatchUserLevelModel)
        {
            playerUserInfo.SetScore((0).ToString());
            opponentUserInfo.SetScore((0).ToString());
            prize.text = (0).ToString();
            levelBar.PrepareProgressBarAnimation(currentUserLevelModel, beforeMatchUserLevelModel);

            _pointsHolder.alpha = 0;
            _fbShareToggle.gameObject.SetActive(true);

            float value;
            // Fill is previous progress over the threshold, clamped at 1. For example, 2 of 5
            // gives 0.4, and 7 of 5 gives 1. A zero previous value gives 0 without dividing.
            if (_previousRewardProgress == 0) value = 0f;
            else if (_previousRewardProgress >= winningsForReward) value = 1;
            else value = (float)_previousRewardProgress/winningsForReward;

            _rewardProgress.SetFillAmountSafe(value);
        }

        public void PlayGameOverAnimationSequence(float playerScore, float oponentScore, long prize, int rewardProgress, int winningsForReward, UserLevelModel currentUserLevelModel, UserLevelModel beforeMatchUserLevelModel, Action onComplete)
        {
            closeButton.interactable = false;
            content.gameObject.SetActive(true);
            playerUserInfo.SetScore((0).ToString());
            opponentUserInfo.SetScore((0).ToString());
            this.prize.text = (0).ToString();
            levelBar.PrepareProgressBarAnimation(currentUserLevelModel, beforeMatchUserLevelModel);

            // The player tween has no callback. It runs alongside the opponent's tween, which has
            // the same 2-second length, and the rest of the chain hangs off the opponent's.
            SetPlayerScore(playerScore, null);
            // The green marker is shown up front when the reward was already full before this
            // match.
            _rewardProgressGreen.SetActive(_previousRewardProgress >= winningsForReward);

            SetOpponentScore(oponentScore, () => AnimatePrizeLabel(prize, () => AnimateUserLevelProgress(currentUserLevelModel, beforeMatchUserLevelModel, () => 
                AnimateRewardProgress(_previousRewardProgress, rewardProgress, winningsForReward, () => {
                    playAgainBtn.interactable = true;
                    closeButton.interactable = true;
                    // The unlock window opens only when progress changed this match and reached
                    // the threshold. For example, 4 to 5 of 5 opens it, while staying at 5 does
                    // not reopen it.
                    if (_previousRewardProgress != rewardProgress && rewardProgress >= winningsForReward)
                    {
                        _newRingUnlockedWindow.Show(_currLocationRewadrId, _locationPositionId, () =>
                        {
                            // A 0.5 second pause after the unlock window's callback, then the
                            // unlock event and onComplete fire together.
                            Observable.Timer(TimeSpan.FromSeconds(0.5)).Subscribe(_ =>
                            {
                                OnUnlockedRingClimed.SafeInvoke();
                                onComplete.SafeInvoke();
                            });
                        });
                    }
                    else if (onComplete != null) onComplete();
                    // Stored after the comparison above so it sees the old value. In the unlock
                    // branch this runs before the delayed onComplete.
                    _previousRewardProgress = rewardProgress;
                }))));
        }

        public void SetLocationRewardState(int rewardProgress)
        {
            _previousRewardProgress = rewardProgress;
        }

        private void OnEnable() {
			_soundHelper = SKLoaderInstaller.DiContainer.Resolve<SimpleSoundHelperKS>();
			_faceBook = SKLoaderInstaller.DiContainer.Resolve<FaceBook>();
		}

		/// <summary>
		/// Opponent wins switch the toggle off in SetOpponentWinlabel; this restores the remembered
		/// value so that forced off state is not carried into the next result.
		/// </summary>
		private void OnDisable() {
			//if user lost don't save shareOn toggle state
			if (!playerUserInfo.IsWinner && !_fbShareToggle.isOn) {
				_fbShareToggle.isOn = _fbTogglePreviousValue;
			}
			_fbTogglePreviousValue = _fbShareToggle.isOn;
		}

		public void SetPlayerIcon(string avatarId)
		{
			playerUserInfo.UpdateUserRingImage(avatarId, true);
		}

	    /// <summary>
	    /// Shows the reward animation object and stores the id and location position that the
	    /// unlock window later receives.
	    /// </summary>
	    public void SetLocationReward(string id, int locationPosition)
	    {
            _levelRewardAnimation.gameObject.SetActiveSafe(true);
	        _currLocationRewadrId = id;
            _locationPositionId = locationPosition;
            _picHolder.UpdateUserRingImage(id);
	    }

        public void SetOpponentIcon(string avatarId)
        {
            opponentUserInfo.UpdateUserRingImage(avatarId, true);
        }

		public void SetPlayerFbImage(string url) {
			playerUserInfo.UpdateFbAvatar(url);
		}

		public void SetOpponentFbImage(string url) {
			opponentUserInfo.UpdateFbAvatar(url);
		}

		public void SetPlayerName(string name) {
			playerUserInfo.UpdateUserName(name);
		}

		public void SetOpponentName(string name) {
			opponentUserInfo.UpdateUserName(name);
		}

        /// <summary>
        /// Only the player side goes through MarkAsWinner; the opponent only gets its IsWinner flag
        /// flipped. Requires _soundHelper, which is resolved in OnEnable.
        /// </summary>
        public void SetPlayerWinLabel(bool isWinner)
        {
            if (isWinner) _soundHelper.PlayWinnerHighlight();
            playerUserInfo.MarkAsWinner(isWinner);
			opponentUserInfo.IsWinner = !isWinner;
        }

		/// <summary>
		/// An opponent win also turns the share toggle off; OnDisable puts back the earlier value.
		/// </summary>
		public void SetOpponentWinlabel(bool isWinner) {
		    if (isWinner)
		    {
		        _soundHelper.PlayWinnerHighlight();
		        _fbShareToggle.isOn = false;
		    }
		    opponentUserInfo.MarkAsWinner(isWinner);
		    playerUserInfo.IsWinner = !isWinner;
		}

		private void SetPlayerScore(float score, Action onComplete)
		{
			// DOTween interpolates a float from 0 to score over 2 seconds, and each step is
			// formatted through TextTools.LongToStr as a decimal.
			DOTween.To(x => playerUserInfo.SetScore(TextTools.LongToStr((decimal)x, false)), 0, score, 2).OnComplete(() => {
				if (onComplete != null) onComplete();
			});
		}

		private void SetOpponentScore(float score, Action onComplete) {
			DOTween.To(x => opponentUserInfo.SetScore(TextTools.LongToStr((decimal)x, false)), 0, score, 2).OnComplete(() => {
				if (onComplete != null) onComplete();
			});
		}

	    /// <summary>
	    /// On completion it runs onComplete and then NextAnimation, so it also advances the
	    /// animation queue. The last argument plays _levelUpAnimation when the level bar calls it.
	    /// </summary>
	    private void AnimateUserLevelProgress(UserLevelModel currentUserLevelModel, UserLevelModel beforeMatchUserLevelModel, Action onComplete)
        {
            Debug.Log("AnimateUserLevelProgress ADD TO QUEUE");

            levelBar.UpdateUserLevelProgress(currentUserLevelModel, beforeMatchUserLevelModel, () =>
            {
                onComplete.SafeInvoke();
                NextAnimation();
            }, true, () => _levelUpAnimation.Play());
        }

        /// <summary>
        /// Three cases. If both values are zero, it shows a "+0" badge and skips the bar. If the
        /// previous value is already at or above the threshold, it shows the green marker with no
        /// badge. Otherwise it shows "+1" or "-1" from the winner flag and tweens the fill; for
        /// example, 2 to 3 of 5 fills from 0.4 to 0.6 over 2 seconds.
        /// </summary>
        private void AnimateRewardProgress(int previousRewardProgress, int rewardProgress, int winningsForReward, Action onComplete)
        {
            if (previousRewardProgress == 0 && rewardProgress == 0)
            {
                PlayPointsAnimation("+0");
                onComplete.SafeInvoke();
                return;
            }
            if (previousRewardProgress >= winningsForReward)
            {
                _rewardProgressGreen.SetActive(true);
                onComplete.SafeInvoke();
                return;
            }
            _rewardProgressGreen.SetActive(false);
            PlayPointsAnimation(playerUserInfo.IsWinner ? "+1" : "-1");
            DOTween.To(val => _rewardProgress.SetFillAmountSafe(val), 
                (float)previousRewardProgress / winningsForReward, 
                (float)rewardProgress / winningsForReward, 2).OnComplete(() =>
                {
                    // When the threshold is reached, the reward animation plays and onComplete
                    // waits 1.5 seconds for it.
                    if (rewardProgress >= winningsForReward)
                    {
                        _levelRewardAnimation.Play();
                        Observable.Timer(TimeSpan.FromSeconds(1.5f)).Subscribe(_ => onComplete.SafeInvoke());
                    }
                    else onComplete.SafeInvoke();
                });
        }

        /// <summary>
        /// Scales the holder to one and fades its alpha, which ResetVisuals set to 0, up to 1 over
        /// a second.
        /// </summary>
        private void PlayPointsAnimation(string value)
        {
            _pointsReached.SetTextSafe(value);
            _pointsHolder.transform.DOScale(Vector3.one, 1).SetEase(Ease.InOutBack);
            _pointsHolder.DOFade(1, 1).SetEase(Ease.InOutBack);
        }

        /// <summary>
        /// The close button stays hidden until the widget's first callback, which shows it again
        /// and advances the animation queue; onClose is passed through to the widget.
        /// </summary>
        public void ShowLevelUpWidget(int newLevel, CountableItem[] levelUpBonus, Action onClose = null)
        {
            Debug.Log("ShowLevelUpWidget ADD TO QUEUE");
                Debug.Log("ShowLevelUpWidget EXECUTE");
                closeButton.SetActiveSafe(false);
                levelUpWidget.Show(newLevel, levelUpBonus, () =>
                {
                    closeButton.SetActiveSafe(true);
                    NextAnimation();

                }, onClose);
        }

		/// <summary>
		/// Enqueues an animation and starts it at once only if nothing is running; otherwise it
		/// waits for the running one's NextAnimation call.
		/// </summary>
		private void AddAnimation(Action animation) {
            _sequence.Enqueue(animation);
		    Debug.Log("AddAnimation sequence.Count: " + _sequence.Count);
            if (_currentAnimation == null)
            {
                 NextAnimation();
            }
		}

        /// <summary>
        /// Clears the current slot, then dequeues and runs the next animation if there is one.
        /// </summary>
        private void NextAnimation()
        {
            Debug.Log("NextAnimation sequence.Count: " + _sequence.Count);

            _currentAnimation = null;
            if (_sequence.Count > 0)
            {
                _currentAnimation = _sequence.Dequeue();
                _currentAnimation.Invoke();
            }
        }

	    public void ScaleOut() {
			// Sets the dim to transparent black, then fades it to half alpha over the location
			// transition time.
			dim.GetComponent<Image>().color = new Color(0, 0, 0, 0);
			dim.DOFade(0.5f, LocationsScroller.LOCATION_VFX_TRANSITION_TIME);
		}

		/// <summary>
		/// Hides the content and locks both buttons; the end of PlayGameOverAnimationSequence
		/// unlocks them.
		/// </summary>
		public void ShowGameEndAnimation(bool isWin) {
			content.gameObject.SetActive(false);
			playAgainBtn.interactable = false;
			closeButton.interactable = false;
		}

		public void HideGameEndAnimation() {
			content.gameObject.SetActive(true);
		}

		private void PlayCloseRotationAnimation(Action callback) {
			// Resets the angles so the 90-degree turn always starts from flat.
			content.localEulerAngles = new Vector3(0, 0, 0);
			Button playButton = playAgainBtn.GetComponent<Button>();
			playButton.interactable = false;
			closeButton.interactable = false;
			LeanTween.alpha(dim.GetComponent<RectTransform>(), 0, LocationsScroller.LOCATION_VFX_TRANSITION_TIME);
			// Lifts the content to local y 115 while the dim fades out and the panel turns edge-on
			// around its up axis.
			LeanTween.moveLocalY(content.gameObject, 115, LocationsScroller.LOCATION_VFX_TRANSITION_TIME);
			LeanTween.rotateAroundLocal(content, Vector3.up, 90f, LocationsScroller.LOCATION_VFX_TRANSITION_TIME).setEase(LeanTweenType.easeInBack).setOnComplete(() => {
				// Rotation is restored for the next showing, but the raised position is not reset
				// here.
				content.localRotation = Quaternion.identity;
				playButton.interactable = true;
				closeButton.interactable = true;
				if (callback != null) callback();
			});
		}

		public void HideLocationReward()
		{
            _levelRewardAnimation.gameObject.SetActiveSafe(false);
		}

        /// <summary>
        /// Casts through decimal so the tweened float is shown in the shared number format.
        /// </summary>
        private void SetPrizeLabel(float x)
        {
            prize.text = TextTools.LongToStr((decimal)x, false);
        }

        /// <summary>
        /// Counts the prize label up from 0 over 1 second, then runs onComplete.
        /// </summary>
        private void AnimatePrizeLabel(long prize, Action onComplete)
        {
            DOTween.To(x => SetPrizeLabel(x), 0, prize, 1).OnComplete(() => onComplete.SafeInvoke());
        }
    }
}
