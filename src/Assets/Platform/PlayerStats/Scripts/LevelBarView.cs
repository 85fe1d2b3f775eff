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
