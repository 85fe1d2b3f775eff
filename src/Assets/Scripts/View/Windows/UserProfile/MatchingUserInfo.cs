/*
 * Drives the opponent-search indicator on a user info panel in one of two modes, chosen by whether
 * _findOpponentAnimation is assigned. With it assigned, searching means a looping sound plus that
 * animation object. Without it, searching means an endlessly rotating spinner image. StartSpinner
 * enters the searching state and StopSpinner leaves it. ResetAvatar always stops silently, and
 * UpdateUserRingImage does the same unless told not to.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

namespace Assets.Scripts.View.Windows.UserProfile
{
    public class MatchingUserInfo : BaseUserInfo
    {
        [SerializeField]
        private Image spinner;

        [SerializeField]
        private GameObject _findOpponentAnimation;

        /// <summary>
        /// Only used in spinner mode. The first StartSpinner creates it and later starts reuse it;
        /// StopSpinner kills and clears it, so the next start builds a fresh one.
        /// </summary>
        private Tween spinnerTween;

        public override void ResetAvatar()
        {
            base.ResetAvatar();
            StopSpinner(false);
        }

        public void StartSpinner()
        {
            if (_findOpponentAnimation != null)
            {
                SKLoaderInstaller.DiContainer.Resolve<SimpleSoundHelperKS>().PlaySearchingOpponent();
                _findOpponentAnimation.SetActive(true);
                spinner.gameObject.SetActive(false);
            }
            else
            {
                if (spinnerTween == null)
                {
                    // Rotates to -360 on z over 2 seconds at a linear pace; SetLoops(-1) repeats
                    // forever, so only Kill ends it.
                    spinnerTween = spinner.transform.DORotate(new Vector3(0, 0, -360), 2f, RotateMode.FastBeyond360).SetEase(Ease.Linear).SetLoops(-1);
                }

                spinner.gameObject.SetActive(true);
            }
        }

        public void StopSpinner(bool withSounds=true)
        {
            if (_findOpponentAnimation != null)
            {
                SKLoaderInstaller.DiContainer.Resolve<SimpleSoundHelperKS>().StopCurrentLoopingSound();
                // Passing withSounds false, as ResetAvatar does, ends the search loop without the
                // match-found sound.
                if (withSounds) { SKLoaderInstaller.DiContainer.Resolve<SimpleSoundHelperKS>().PlayMatchFound(); }
                _findOpponentAnimation.SetActive(false);
                spinner.gameObject.SetActive(false);
            }
            else
            {
                if (spinnerTween != null)
                {
                    spinnerTween.Kill();
                    spinnerTween = null;
                }
                spinner.gameObject.SetActive(false);
            }
        }

        public override void UpdateUserRingImage(string ringId, bool isStopSpinnerAfterUpdate = true)
        {
            base.UpdateUserRingImage(ringId, true);

            if (isStopSpinnerAfterUpdate)
            {
                StopSpinner(false);
            }
        }
    }
}
