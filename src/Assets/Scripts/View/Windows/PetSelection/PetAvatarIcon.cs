/*
 * One scroll item that displays an avatar prefab as a child. The prefab is chosen by the data's
 * AvatarToCmsMap through PetAvatarAssetConfig. The instance is kept while successive updates carry
 * the same item id and is replaced when the id changes. Each update hands the data to the
 * AvatarViewProvider inside the instance and switches its animation by selection state. Alpha is
 * driven from outside to fade items by their distance from the scroll centre.
 */
using System;
using Assets.Scripts.Helpers;
using Assets.Scripts.Models.PetSelection;
using UnityEngine;

namespace Assets.Scripts.View.Windows.PetSelection
{
    [RequireComponent(typeof(CanvasGroup))]
    public class PetAvatarIcon : MonoBehaviour, IScrollItem<PetAvatarInfo>
    {
        /// <summary>
        /// Fetched lazily on the first Alpha access; RequireComponent guarantees one exists.
        /// </summary>
        private CanvasGroup canvasGroup;

        private Action OnClick;

        private string avatarId;

        /// <summary>
        /// _instanse and _prevAvatarInfo together decide whether the child prefab can be reused on
        /// the next update.
        /// </summary>
        private GameObject _instanse;
        private PetAvatarInfo _prevAvatarInfo;

        public float Alpha
        {
            get
            {
                if (canvasGroup == null)
                {
                    canvasGroup = GetComponent<CanvasGroup>();
                }

                return canvasGroup.alpha;
            }

            set
            {
                if (canvasGroup == null)
                {
                    canvasGroup = GetComponent<CanvasGroup>();
                }

                canvasGroup.alpha = value;
            }
        }

        private void Listener_OnPointerUpHandler()
        {
            if (OnClick != null)
            {
                OnClick();
            }
        }

        /// <summary>
        /// Entry point from the scroller: the item's id is both the ItemId and the key for reuse.
        /// </summary>
        public void UpdateView(PetAvatarInfo petAvatar)
        {
            SetImage(petAvatar.id, petAvatar);
        }

        /// <summary>
        /// The prefab lookup runs on every call. Its result is only used when a new instance is
        /// created. For example, re-sending the same id with isSelected flipped keeps the existing
        /// instance and only changes its animation.
        /// </summary>
        private void SetImage(string imageId, PetAvatarInfo data)
        {
            avatarId = imageId;
            var spriteSet = PetAvatarAssetConfig.Instance.GetAssetById(data.AvatarToCmsMap);

            // A different item destroys the existing instance before a new one is made.
            if (_instanse != null && _prevAvatarInfo.id != data.id)
            {
                Destroy(_instanse);
                _instanse = null;
            }

            if (_instanse == null)
            {
                _instanse = Instantiate(spriteSet, Vector3.zero, Quaternion.identity, transform);
                _instanse.transform.localPosition = Vector3.zero;
            }

            _prevAvatarInfo = data;

            if (_instanse != null)
            {
                // The provider and the animation controller are searched for under the instance,
                // so either may be absent.
                ApplyAvatarInfo(_instanse.GetComponentInChildren<AvatarViewProvider>(), data);
                var animationController = _instanse.GetComponentInChildren<AvatarAnimationController>();

                if (animationController == null)
                {
                    // user ring
                    return;
                }

                if (data.isSelected)
                {
                    animationController.PlayHappyAnimation(true); //Animate in case it is selected
                }
                else
                {
                    animationController.ForceSetIdleAnimation(); //Stop animation
                }
            }
        }

        /// <summary>
        /// Override hook: the base item passes false, so AvatarViewProvider never shows its lock
        /// label here. RingAvatarIcon passes true.
        /// </summary>
        protected virtual void ApplyAvatarInfo(AvatarViewProvider provider, PetAvatarInfo data)
        {
            if (provider != null)
            {
                provider.ApplyAvatarInfo(data, false);
            }
        }

        /// <summary>
        /// Empty string until the first UpdateView sets an id.
        /// </summary>
        public string ItemId()
        {
            return avatarId ?? string.Empty;
        }

        /// <summary>
        /// Drops the click callback so the destroyed item holds no reference to its listener.
        /// </summary>
        private void OnDestroy()
        {
            OnClick = null;
        }

        public void SetClickListener(Action OnClick)
        {
            this.OnClick = OnClick;
        }
    }
}
