/*
 * Switches a game-screen panel between a normal state and a stuck state. The normal state shows
 * the end-game button and the location logo. The stuck state shows the stuck panel with a live
 * timer and hides the logo. SetTimerText enters the stuck state and stores the text source; Update
 * then polls that source every frame while the stuck panel is active. The logo component is looked
 * up lazily in the overlay container and may be absent.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.View.Windows
{
    public class TimePanelHolder : MonoBehaviour
    {
        [SerializeField] Text timerText;
        [SerializeField] GameObject stuckPanel;
        [SerializeField] GameObject timeSlider;
        [SerializeField] GameObject endGameButton;

        [SerializeField] private GameObject _timerBackPanel;
        [SerializeField] private GameObject _backOverlayContainer;

        /// <summary>
        /// Assigned by SetTimerText in the same call that activates the stuck panel; Update reads
        /// it only while that panel is active.
        /// </summary>
        Func<string> timerTextGetter;
        private LocationLogoOnBg _logoOnGameFieldBg;

        void GoToStuckState()
        {
            stuckPanel.SetActive(true);
            timeSlider.SetActive(false);
            endGameButton.SetActive(false);
            SetLogoVisibility(false);
        }

        void GoToNormalState()
        {
            stuckPanel.SetActive(false);
            // The time slider is turned off in both states.
            timeSlider.SetActive(false);
            endGameButton.SetActive(true);
            SetLogoVisibility(true);
        }

        public void ResetState()
        {
            GoToNormalState();
        }

        public void SetTimerText(Func<string> timerTextGetter)
        {
            // Only the first call switches state; later calls just replace the text source.
            if (!stuckPanel.activeInHierarchy)
            {
                GoToStuckState();
            }
            this.timerTextGetter = timerTextGetter;

            SetLogoVisibility(false);
        }

        // Use this for initialization
        void Start()
        {
            GoToNormalState();
        }

        // Update is called once per frame
        void Update()
        {
            // activeInHierarchy is checked, so an inactive parent also stops polling. The logo is
            // re-hidden every frame while stuck.
            if (stuckPanel.activeInHierarchy)
            {
                timerText.text = timerTextGetter();
                SetLogoVisibility(false);
            }
        }

        private void SetLogoVisibility(bool isVisible)
        {
            // While no logo has been found, each call searches again.
            if (_logoOnGameFieldBg == null)
            {
                _logoOnGameFieldBg = _backOverlayContainer.GetComponentInChildren<LocationLogoOnBg>();
            }

            if (_logoOnGameFieldBg != null)
            {
                _logoOnGameFieldBg.SetLogoVisibility(isVisible);
            }
        }

        public void SetPanelVisibility(bool isVisible)
        {
            _timerBackPanel.SetActive(isVisible);
            // The back panel and the logo are shown oppositely.
            SetLogoVisibility(!isVisible);
        }
    }
}
