/*
 * Runs the level-up popup: it scales and fades in, shows the new level and a safe, and swaps in
 * the rewards panel once the safe is cracked. Show resets the widget through Init, plays
 * AnimateIn, then fills LevelUpRewardsContent with the bonuses. Pressing the crack button triggers
 * the safe animator and two timers that switch to the rewards at 3 and 5 seconds. When the rewards
 * panel reports that everything is collected, or Hide is called, AnimateOut scales the widget
 * away, deactivates it and runs the OnComplete callback given to Show.
 */
using Assets.Platform.WebApi.DTO;
using DG.Tweening;
using System;
using UniRx;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Assets.Scripts.View.Windows.GameResults
{
    [RequireComponent(typeof(CanvasGroup))]
    public class LevelUpWidget : MonoBehaviour
    {
        [SerializeField] private Button _safeCrackButton;
        [SerializeField] private GameObject _safeContent;
        [SerializeField] private LevelUpRewardsContent _rewardContent;
        [SerializeField] private GameObject _levelPanel;
        [SerializeField] private Animator _safeCrackAnimator;
        [SerializeField] private Text _levelValueText;
        /// <summary>
        /// Duration in seconds of the scale tweens in and out; the fade durations are fixed
        /// separately.
        /// </summary>
        [SerializeField] private float animationTime = 0.6f;

        Sequence showSequence;
        Sequence hideSequence;

        private Action OnComplete;
        private Action OnClose;

        private CanvasGroup _canvasGroup;

        private UserRingPicHolder[] additionalIcons;
        private IDisposable keyboardListener;
        private SimpleSoundHelperKS soundHelper;

        /// <summary>
        /// Caches the CanvasGroup on first use; RequireComponent keeps one on this object.
        /// </summary>
        private CanvasGroup CanvasGroup
        {
            get { return _canvasGroup ?? (_canvasGroup = GetComponent<CanvasGroup>()); }
        }

        #region Unity Lifecycle

        private void Awake()
        {
            _safeCrackButton.onClick.AddListener(() => OnCrackButtonClick());
            // Subscribed once in Awake, so the rewards panel ends the popup however many times
            // Show runs.
            _rewardContent.OnAllCollected += RewardContent_OnAllCollectedEventHandler;
        }

        /// <summary>
        /// Puts every part back to its starting look, so a later Show starts from the same state as
        /// the first.
        /// </summary>
        private void Init()
        {
            _safeContent.SetActive(true);
            _rewardContent.gameObject.SetActive(false);
            _safeCrackButton.gameObject.SetActive(true);
            _levelPanel.gameObject.SetActive(true);
            _safeCrackAnimator.SetTrigger("ResetSafeAnimation");
            _safeCrackButton.interactable = true;
            // Starts at double size and transparent; AnimateIn shrinks it to 1 while fading it in.
            transform.localScale = new Vector3(2f, 2f, 1f);
            CanvasGroup.alpha = 0f;
            // A y scale of 0 flattens the crack button until AnimateIn scales it to (1, 1, 1)
            // starting at 1.6 s.
            _safeCrackButton.transform.localScale = new Vector3(1.1f, 0f, 1f);
            _safeCrackButton.GetComponent<CanvasGroup>().alpha = 0f;
        }

        private void AnimateIn()
        {
            soundHelper.PlayLevelUpOpenning();

            showSequence = DOTween.Sequence();

            // Timeline with the default animationTime of 0.6 s: fade-in 0–1.5 s, scale from 2 to 1
            // over 0–0.6 s, button fade 1.4–2.0 s, button scale 1.6–2.2 s.
            showSequence.Append(CanvasGroup.DOFade(1, 1.5f));
            showSequence.Insert(0, transform.DOScale(1, animationTime).SetEase(Ease.OutBack));

            showSequence.Insert(1.4f, _safeCrackButton.GetComponent<CanvasGroup>().DOFade(1, animationTime).SetEase(Ease.OutBack));
            showSequence.Insert(1.6f, _safeCrackButton.transform.DOScale(1, animationTime).SetEase(Ease.OutBack));
        }

        private void AnimateOut()
        {
            hideSequence = DOTween.Sequence();
            hideSequence.Append(CanvasGroup.DOFade(0, 1f));

            hideSequence.Insert(0, transform.DOScale(3, animationTime).SetEase(Ease.InBack));

            // Hiding and the callback happen only when Show was given a non-null OnComplete.
            hideSequence.OnComplete(() =>
            {
                if (OnComplete != null)
                {
                    CanvasGroup.alpha = 0;
                    gameObject.SetActive(false);
                    OnComplete();
                }
            });
        }

        private void OnEnable()
        {

        }

        private void OnDisable()
        {
            if (keyboardListener != null)
            {
                keyboardListener.Dispose();
            }
        }

        #endregion

        #region Private Methods

        private void OnCrackButtonClick()
        {
            _safeCrackAnimator.SetTrigger("PlaySafeOpenAnimation");
            soundHelper.PlayButtonTap();
            // Made non-interactable so repeated taps cannot restart the safe animation or start
            // more timers.
            _safeCrackButton.interactable = false;

            var soundService = SKLoaderInstaller.DiContainer.Resolve<SimpleSoundHelperKS>();
            soundService.PlaySafeSpinning();

            // At 3 s the rewards panel appears while the crack button and level panel are hidden.
            Observable.Timer(TimeSpan.FromSeconds(3)).Subscribe(_ =>
            {
                _rewardContent.gameObject.SetActive(true);
                _safeCrackButton.gameObject.SetActive(false);
                _levelPanel.gameObject.SetActive(false);
                SKLoaderInstaller.DiContainer.Resolve<SimpleSoundHelperKS>().PlaySafeDoorOpen();
            });

            // At 5 s the button and level panel come back, the safe is removed and the reward glow
            // loop starts.
            Observable.Timer(TimeSpan.FromSeconds(5)).Subscribe(_ =>
            {
                _safeCrackButton.gameObject.SetActive(true);
                _levelPanel.gameObject.SetActive(true);
                _safeContent.SetActive(false);
                _rewardContent.PlayIddleAnimations();
            });
        }

        public void Hide()
        {
            if (_safeCrackButton != null)
            {
                // Turning off the button component keeps further clicks from starting the safe
                // sequence during the exit.
                _safeCrackButton.enabled = false;
            }

            if (showSequence != null)
            {
                // Passing true completes the show sequence first, so its end values are in place
                // before the exit tweens start from them.
                showSequence.Kill(true);
            }

            AnimateOut();
        }

        #endregion

        #region Public Methods

        public void Show(int newLevel, CountableItem[] levelUpBonus, Action OnComplete, Action onClose)
        {
            // Resolved on the first Show and reused afterwards, including by AnimateIn and the
            // crack handler.
            if (soundHelper == null)
                soundHelper = SKLoaderInstaller.DiContainer.Resolve<SimpleSoundHelperKS>();

            Debug.Log($"show level up newLevel: {newLevel}  OnComplete: {OnComplete}");
            this.OnComplete = OnComplete;
            soundHelper.PlayCollectScore();
            OnClose = onClose;
            gameObject.SetActive(true);
            _safeCrackButton.enabled = true;

            _levelValueText.text = newLevel.ToString();

            Init();
            AnimateIn();

            // Filled after Init has hidden the rewards panel, so the cards stay out of sight until
            // the safe opens.
            _rewardContent.SetBonusItems(levelUpBonus);
        }

        private void RewardContent_OnAllCollectedEventHandler(object sender, EventArgs e)
        {
            AnimateOut();
            _rewardContent.StopIddleAnimations();
        }

        #endregion
    }
}
