/*
 * Keeps one avatar instance under the child named RingAvatarHolder and rebuilds it only when the
 * ring id changes. It can also trigger a happy or sad animation on that instance.
 */
using Assets.Scripts.Models.PetSelection;
using Assets.Scripts.View.Windows.PetSelection;
using Assets.Scripts.WebApi;
using UnityEngine;

namespace Assets.Scripts.View.Windows
{
    public class UserRingPicHolder : MonoBehaviour
    {
        [SerializeField]
        public bool stateChangeAnimationPlayed;

        [SerializeField]
        private bool animationPlaying;

        private string _prevRingId;

        private GameObject _instanse;

        private Transform _avatarHolder;

        public void UpdateUserRingImage(string ringId, PetAvatarInfo.AvatarState avatarState=PetAvatarInfo.AvatarState.Normal)
        {
            // Unknown ids fall back to "default", and that substituted id is what gets compared
            // and remembered below.
            if (!PetAvatarAssetConfig.Instance.HasKey(ringId))
            {
                ringId = "default";
            }
            if (_avatarHolder == null)
            {
                _avatarHolder = transform.Find("RingAvatarHolder");
            }
            // The error is logged only when the holder is missing and both a parent and a
            // grandparent exist to name. Without a holder, the instance is created with no parent.
            if (_avatarHolder == null && transform.parent != null && transform.parent.parent != null)
            {
                Debug.LogError("No avatar holder in " + transform.parent.name + " in " + transform.parent.parent.name);
            }
            GameObject asset = PetAvatarAssetConfig.Instance.GetAssetById(ringId);

            // The same id keeps the existing instance and a new id destroys it. For example,
            // "default" followed by "default" reuses the instance, then a different known id
            // rebuilds it. Destroy is deferred to the end of the frame, so the old object briefly
            // coexists with the new one.
            if (_instanse != null && _prevRingId != ringId)
            {
                Destroy(_instanse);
                _instanse = null;
            }
            if (_instanse == null)
            {
                _instanse = Instantiate(asset, Vector3.zero, Quaternion.identity, _avatarHolder);
                _instanse.transform.localPosition = Vector3.zero;
            }
            _prevRingId = ringId;

            if(_instanse != null)
            {
                var animationController = _instanse.GetComponentInChildren<AvatarAnimationController>();
                if (animationController == null) return;

                // Normal plays nothing, and so does any state other than Happy or Sad.
                if (!animationPlaying && avatarState != PetAvatarInfo.AvatarState.Normal)
                {
                    if (avatarState == PetAvatarInfo.AvatarState.Happy)
                    {
                        animationController.PlayHappyAnimation(false);
                    }
                    else if (avatarState == PetAvatarInfo.AvatarState.Sad)
                    {
                        animationController.PlaySadAnimation();
                    }
                }
            }
        }
    }
}
