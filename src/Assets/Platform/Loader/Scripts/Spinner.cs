/*
 * Loading spinner that rotates its body image, animates a percentage with DOTween, and cycles
 * through a fixed list of tips with a UniRx timer. UpdateProgress(int, float) tweens an integer
 * toward a target, and the parameterless UpdateProgress pushes each tweened value into whichever
 * text, TextMeshPro and slider outputs are assigned.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using TMPro;
using System;
using UniRx;

namespace Assets.Platform.Loader.Scripts
{
    public class Spinner : MonoBehaviour
    {
        [SerializeField]
        private Image body;

        [SerializeField]
        private string _progressTextFormat = "{0}%";

        [SerializeField]
        private Text progressText;

        [SerializeField]
        private TextMeshProUGUI _progressTextMesh;

        [SerializeField]
        private Slider _progressSlider;

        [SerializeField]
        private Text _tipsText;

        string[] _tips = new string[]
        {
            "Feeding the Pets",
            "Opening new Card Decks",
            "Checking all locations",
            "Polishing the Coins",
            "Checking internet Connection",
        };


        private int progressValue;
        private Tween progressTween;
        private IDisposable _tipsSubscription;

        private void OnDestroy()
        {
            if (_tipsSubscription != null)
            {
                _tipsSubscription.Dispose();
                _tipsSubscription = null;
            }
        }

        private void Update()
        {
            if (body != null)
            {
                // Spins 150 degrees per second. Scaling by deltaTime keeps the speed independent
                // of frame rate.
                body.transform.Rotate(Vector3.back * Time.deltaTime * 150);
            }
        }

        /// <summary>
        /// Kills any running tween first, so two tweens never write progressValue at once. The new
        /// tween runs linearly from the current value. Example: from 0 to 100 over 1 s, it reads
        /// about 50 at 0.5 s.
        /// </summary>
        public void UpdateProgress(int progress, float duration = 3)
        {
            if (progressTween != null)
            {
                progressTween.Kill();
            }

			progressTween = DOTween.To(() => progressValue, (nextProgress) => progressValue = nextProgress, progress, duration)
                .SetEase(Ease.Linear)
                .OnUpdate(UpdateProgress);
        }

        public void StartShowTips()
        {
            if (_tipsText == null)
            {
                return;
            }

            if (_tipsSubscription != null)
            {
                _tipsSubscription.Dispose();
            }

            // Captured by the subscription, so each StartShowTips restarts at the first tip.
            var tipsCounter = 0;
            // Shows a new tip every 5s starting at once. A previous timer is disposed first, and
            // the current one is disposed when the spinner is destroyed.
            _tipsSubscription = Observable.Timer(TimeSpan.FromSeconds(0), TimeSpan.FromSeconds(5)).Subscribe(l =>
                {
                    _tipsText.text = _tips[tipsCounter];
                    tipsCounter++;
                    if (tipsCounter >= _tips.Length)
                    {
                        tipsCounter = 0;
                    }
                });
        }
		
        /// <summary>
        /// Formats with _progressTextFormat, so 42 becomes "42%" by default. The slider gets the
        /// same integer, and the TextMeshPro text and slider are skipped when unassigned.
        /// </summary>
        void UpdateProgress()
        {
            var txt = string.Format(_progressTextFormat, progressValue);

            progressText.SetTextSafe(txt);

            if (_progressTextMesh != null)
            {
                _progressTextMesh.text = txt;
            }

            if (_progressSlider != null)
            {
                _progressSlider.value = progressValue;
            }
        }
    }
}
