/*
 * Shows a player's name, score and win state on a results screen, and holds back the winner
 * animation for two seconds after MarkAsWinner.
 */
using Assets.Scripts.WebApi;
using System;
using TMPro;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.View.Windows.UserProfile
{
    [RequireComponent(typeof(Animation))]
    public class ResultsUserInfo : BaseUserInfo
    {
        [SerializeField]
        private Image _winnerSign;

        [SerializeField]
        private Text scores;

        [SerializeField]
        private TextMeshProUGUI nameOfUser;

        [SerializeField]
        private GameObject[] _shouldBeDisabledBeforeAnimation;

        [HideInInspector]
        public bool IsWinner;

        public void SetScore(string value)
        {
            scores.SetTextSafe(value);
        }

        public void MarkAsWinner(bool isWinner)
        {
            // RequireComponent guarantees this Animation exists. It is disabled at once so nothing
            // plays during the delay, and the listed objects are hidden before it starts.
            Animation winAnimation = GetComponent<Animation>();
            winAnimation.enabled = false;
            foreach (GameObject t in _shouldBeDisabledBeforeAnimation)
            {
                t.gameObject.SetActive(false);
            }

            // After 2 seconds the animation is re-enabled and played, but only for a winner;
            // IsWinner is set immediately, before the timer fires.
            var timer = Observable.Timer(TimeSpan.FromSeconds(2));
            timer.Subscribe(_ =>
            {
                if (isWinner)
                {
                    winAnimation.enabled = true;
                    winAnimation.Play();
                }
            });

            IsWinner = isWinner;
        }

        public override void UpdateUserName(string textName)
        {
            if (nameOfUser != null)
                nameOfUser.text = textName;
        }
    }
}
