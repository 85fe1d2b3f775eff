using System;
using Assets.Platform.WebApi.DTO;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UniRx;

namespace Assets.Platform.PlayerStats.Scripts
{
    public class LevelBarView : MonoBehaviour
    {
        [SerializeField] private Image progressImg;
        [SerializeField] private Slider _progressSlider;
        [SerializeField] private Text levelTxt;
        [SerializeField] private Text _xpValueDetails;
        [SerializeField] private Transform XPCircleTransform;
        [SerializeField] private CanvasGroup XPCircleCanvasGroup;
        [SerializeField] private TextMeshProUGUI XPCircleText;

        private UserLevelModel previousUserLevelModel;

        [SerializeField] private float _delayInSecondsBeforeLevelUpCallbackDuringLevelUpAnimation = 0.5f;

        public void PrepareProgressBarAnimation(UserLevelModel currentUserLevelModel, UserLevelModel beforeMatchUserLevelModel)
        {
            int lastLevel = currentUserLevelModel.Level;
            // Fraction of the current level already earned, e.g. Xp 150 between 100 and 300 gives
            // 0.25.
            float lastProgress = (currentUserLevelModel.Xp - currentUserLevelModel.CurrentLevelXp) / (float)(currentUserLevelModel.NextLevelXp - currentUserLevelModel.CurrentLevelXp);

            int startLevel = lastLevel;
            // The starting level and a zero fill overwrite the current values computed above, so
            // the bar always begins empty at the pre-match level.
            float startProgress = lastProgress;

            startLevel = beforeMatchUserLevelModel.Level;
            startProgress = 0;
			levelTxt.text = startLevel.ToString();
			UpdateProgress(startProgress);
			XPCircleText.text = " ";
        }

        /// <summary>
        /// Shows the level, xp and fill of currentUserLevelModel; onComplete runs at the end.
        /// Animated, the fill runs from what the bar shows (after PrepareProgressBarAnimation,
        /// empty at the pre-match level) and the circle shows the xp gained. On a level-up the bar
        /// fills to the end and shows the new level; after the level-up delay it calls onLevelUp
        /// and fills the new level from empty.
        /// </summary>
        public void UpdateUserLevelProgress(UserLevelModel currentUserLevelModel, UserLevelModel beforeMatchUserLevelModel = null,
            Action onComplete = null, bool isAnimated = false, Action onLevelUp = null)
        {
            previousUserLevelModel = currentUserLevelModel;
            float progress = GetProgress(currentUserLevelModel);
            if (_xpValueDetails != null)
                _xpValueDetails.text = currentUserLevelModel.Xp + "/" + currentUserLevelModel.NextLevelXp;
            Action done = () => { if (onComplete != null) onComplete(); };
            if (!isAnimated || beforeMatchUserLevelModel == null)
            {
                levelTxt.text = currentUserLevelModel.Level.ToString();
                UpdateProgress(progress);
                done();
                return;
            }

            XPCircleText.text = "+" + Math.Max(0, currentUserLevelModel.Xp - beforeMatchUserLevelModel.Xp);
            XPCircleCanvasGroup.alpha = 1;
            float from = progressImg != null ? progressImg.fillAmount : 0f;
            if (currentUserLevelModel.Level <= beforeMatchUserLevelModel.Level)
            {
                DOTween.To(x => UpdateProgress(x), from, progress, 1f).OnComplete(() => done());
                return;
            }
            DOTween.To(x => UpdateProgress(x), from, 1f, 1f).OnComplete(() =>
            {
                levelTxt.text = currentUserLevelModel.Level.ToString();
                Observable.Timer(TimeSpan.FromSeconds(_delayInSecondsBeforeLevelUpCallbackDuringLevelUpAnimation)).Subscribe(_ =>
                {
                    if (onLevelUp != null) onLevelUp();
                    DOTween.To(x => UpdateProgress(x), 0f, progress, 1f).OnComplete(() => done());
                });
            });
        }

        /// <summary>
        /// Fraction of the level earned, 0..1; a level with no xp span (the last one) shows full.
        /// </summary>
        private static float GetProgress(UserLevelModel model)
        {
            long span = model.NextLevelXp - model.CurrentLevelXp;
            return span <= 0 ? 1f : Mathf.Clamp01((model.Xp - model.CurrentLevelXp) / (float)span);
        }

        /// <summary>
        /// Writes one value to both the fill image and the optional slider so they never disagree.
        /// </summary>
        private void UpdateProgress(float value)
        {            
            progressImg.SetFillAmountSafe(value);
			if (_progressSlider != null) {
				_progressSlider.value = value;
			}
        }
    }
}
