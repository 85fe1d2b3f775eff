/*
 * Popup announcing a newly won ring. Show clears and refills the location logo, sets the ring
 * image, stores the close callback and activates the object. The claim button later plays the
 * collect animation and closes the popup again. The close runs on a 1.5-second timer so the claim
 * animation can play, with the button locked in the meantime.
 */
using System;
using Assets.Platform.Common;
using Assets.Scripts.Models.Lobby;
using Assets.Scripts.Models.PetSelection;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.View.Windows
{
    public class NewRingUnlockedWindow : MonoBehaviour
    {
        [SerializeField]
        private Button _claimButton;
        [SerializeField]
        private Transform _locationLogoHolder;
        [SerializeField]
        private UserRingPicHolder _ringHolder;

        private Action _onClose;
        private Animator _animator;

        void Start()
        {
            _claimButton.onClick.AddListener(OnClaimButtonClick);
            _animator = GetComponent<Animator>();
        }

        private void OnClaimButtonClick()
        {
            SKLoaderInstaller.DiContainer.Resolve<SimpleSoundHelperKS>().PlayRingCollect();
            _animator.SetTrigger("PlayItemClimedAnimation");
            _claimButton.interactable = false;
            Observable.Timer(TimeSpan.FromSeconds(1.5)).Subscribe(_ =>
            {
                _onClose.SafeInvoke();
                _claimButton.interactable = true;
                _animator.enabled = false;
                gameObject.SetActive(false);
            });
        }

        public void Show(string ringId, int locationPosition, Action onClose)
        {
            // Show can run before Start if the object starts inactive, so the animator is fetched
            // here too.
            if (_animator == null)
            {
                _animator = GetComponent<Animator>();
            }

            if (!_animator.enabled)
            {
                // Re-enabled here because closing disables the animator.
                _animator.enabled = true;
            }
            SKLoaderInstaller.DiContainer.Resolve<SimpleSoundHelperKS>().PlayRingRewarded();

            foreach (Transform child in _locationLogoHolder.transform)
            {
                Destroy(child.gameObject);
            }
            var locationData = LocationsAssetConfig.Instance.LocationAssetsByPosition(locationPosition);
            if (locationData != null)
            {
                Instantiate(locationData.smallIcon, _locationLogoHolder);
            }
               
            _ringHolder.UpdateUserRingImage(ringId, PetAvatarInfo.AvatarState.Normal);
            _onClose = onClose;
            gameObject.SetActive(true);
        }
    }
}
