/*
 * Avatar selection window with two scrollers, pets and rings, bound to the same avatar list and
 * kept on the same index. When either scroller reports a new current index, the other snaps to it
 * and OnCurrentItemIndexChanged fires. Button clicks and pet taps are only forwarded as events; a
 * listener decides what they mean and calls the setters back. Showing and hiding fade the
 * CanvasGroup with 0.3 s DOTween tweens. The pet scroller's nearest-index stream drives per-item
 * alpha through UpdateAlpha.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Models.Lobby;
using Assets.Scripts.Models.PetSelection;
using Assets.Platform.Common;
using DG.Tweening;
using UniRx;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Zenject;

namespace Assets.Scripts.View.Windows.PetSelection
{
    public class PetSelectionWindow : global::View.WindowBase
    {
        [SerializeField] Button selectBtn;
        [SerializeField] GameObject selected;
        [SerializeField] GameObject unlockButton;
        [SerializeField] Image backImage;
        [SerializeField] Image unlockProgress;
        [SerializeField] Button buttonLeft;
        [SerializeField] Button buttonRight;
        [SerializeField] Button closeButton;

        [SerializeField] private PetAvatarScroller petScroller;
        [SerializeField] private RingAvatarScroller ringScroller;

        [SerializeField] private Transform _iconHolder;

        private CanvasGroup canvasGroup = null;
        /// <summary>
        /// Held so Hide can finish an ongoing show fade and avoid starting a second hide fade.
        /// </summary>
        private Tween showTween = null;
        private Tween hideTween = null;

        public event Action OnLeftBtnClicked;
        public event Action OnRightBtnClicked;
        public event Action OnClose;
        public event Action<int> OnCurrentItemIndexChanged;
        public event Action OnPetAvatarSelected;

        /// <summary>
        /// These read only the pet scroller; the ring scroller is assumed to sit on the same index
        /// because every scroll call moves both.
        /// </summary>
        public int CurrentIndex {get { return petScroller.CurrentInedx; }}
        public bool IsCurrentItemFirst { get { return petScroller.IsCurrentItemFirst; } }
        public bool IsCurrentItemLast { get { return petScroller.IsCurrentItemLast; } }

        /// <summary>
        /// Clears the listeners Awake added to the close, left and right buttons.
        /// </summary>
        private void OnDestroy()
        {
            closeButton.onClick.RemoveAllListeners();
            buttonLeft.onClick.RemoveAllListeners();
            buttonRight.onClick.RemoveAllListeners();
        }

        /// <summary>
        /// ind is a fractional scroll position. The nearest item gets alpha (1 - distance)^4, and
        /// its two neighbours use the same formula. For example, ind 2.3 gives item 2 0.7^4 =
        /// 0.2401 and item 3 0.3^4 = 0.0081. Item 1 gets (-0.3)^4 = 0.0081 because the even power
        /// makes the negative base positive. At a whole index the neighbours get 0. Items further
        /// away keep whatever alpha they last had.
        /// </summary>
        private void UpdateAlpha(float ind)
        {
            var centerIndex = Mathf.RoundToInt(ind);
            var leftIndex = centerIndex - 1;
            var rightIndex = centerIndex + 1;
            var centerAlpha = Mathf.Pow(1f - Math.Abs(ind - centerIndex), 4);
            var leftAlpha = Mathf.Pow(1f - Math.Abs(ind - leftIndex), 4);
            var rightAlpha = Mathf.Pow(1f - Math.Abs(ind - rightIndex), 4);

            // A null result is skipped, so index -1 or one past the end is harmless.
            var item = petScroller.GetItemViewById(centerIndex);

            if (item != null)
            {
                item.Alpha = centerAlpha;
            }

            item = petScroller.GetItemViewById(leftIndex);

            if (item != null)
            {
                item.Alpha = leftAlpha;
            }

            item = petScroller.GetItemViewById(rightIndex);

            if (item != null)
            {
                item.Alpha = rightAlpha;
            }
        }

        void Awake()
        {
            // Starts fully transparent and hidden, so Show always fades in from 0.
            canvasGroup = GetComponent<CanvasGroup>();
            canvasGroup.alpha = 0f;
            base.Hide();

            // The first value emitted is dropped; only later positions update alpha.
            petScroller.NearestIndex
                .Skip(1)
                .Subscribe(UpdateAlpha);

            selectBtn.onClick.AddListener(() =>
            {
                if (OnPetAvatarSelected != null)
                {
                    OnPetAvatarSelected();
                }
            });

            closeButton.onClick.AddListener(() =>
            {
                if (OnClose != null)
                {
                    OnClose();
                }
            });

            // Tapping a pet raises the same selection event as the select button.
            petScroller.OnClick += () =>
            {
                if (OnPetAvatarSelected != null)
                {
                    OnPetAvatarSelected();
                }
            };

            // Cross-sync: a swipe on either scroller snaps the other to the same index.
            // OnCurrentItemIndexChanged can therefore originate from either scroller.
            petScroller.OnCurrentIndexChanged += x =>
            {
                ringScroller.SnapToIndex(x);

                if (OnCurrentItemIndexChanged != null)
                {
                    OnCurrentItemIndexChanged(x);
                }
            };

            ringScroller.OnCurrentIndexChanged += x =>
            {
                petScroller.SnapToIndex(x);

                if (OnCurrentItemIndexChanged != null)
                {
                    OnCurrentItemIndexChanged(x);
                }
            };

            buttonLeft.onClick.AddListener(() =>
            {
                if (OnLeftBtnClicked != null)
                {
                    OnLeftBtnClicked();
                }
            });

            buttonRight.onClick.AddListener(() =>
            {
                if (OnRightBtnClicked != null)
                {
                    OnRightBtnClicked();
                }
            });
        }

        public void SetScrollerVisibility(bool isVisible)
        {
            petScroller.gameObject.SetActive(isVisible);
            ringScroller.gameObject.SetActive(isVisible);
        }

        /// <summary>
        /// Moves both scrollers. A whole index makes the target item alpha 1 and its neighbours 0.
        /// </summary>
        public void ScrollTo(int index, bool isInstant = false)
        {
            petScroller.SnapToIndex(index, isInstant);
            ringScroller.SnapToIndex(index, isInstant);

            UpdateAlpha(index);
        }

        /// <summary>
        /// Snaps instantly by item id, then takes the resulting index from the pet scroller for
        /// alpha.
        /// </summary>
        public void ScrollToItem(PetAvatarInfo petAvatar)
        {
            petScroller.SnapToItemId(petAvatar.id, true);
            ringScroller.SnapToItemId(petAvatar.id, true);

            UpdateAlpha(petScroller.CurrentInedx);
        }

        public void ScrollLeft()
        {
            petScroller.ScrollLeft();
            ringScroller.ScrollLeft();
        }

        public void ScrollRight()
        {
            petScroller.ScrollRight();
            ringScroller.ScrollRight();
        }

        public void SetArrowButtonsVisibility(bool left, bool right)
        {
            buttonLeft.interactable = left;
            buttonRight.interactable = right;
        }

        /// <summary>
        /// Both scrollers get the same list so their indices refer to the same avatar.
        /// </summary>
        public void BindDataToItems(List<PetAvatarInfo> petAvatars)
        {
            petScroller.FloodFillChilds(petAvatars);
            ringScroller.FloodFillChilds(petAvatars);
        }

        /// <summary>
        /// The transition argument is not used; the fade is always 0.3 s linear from the current
        /// alpha to 1.
        /// </summary>
        public override void Show(Action<GameObject, Action> transition = null)
        {
            base.Show();
            showTween = canvasGroup
                .DOFade(1f, 0.3f)
                .SetEase(Ease.Linear);
        }

        /// <summary>
        /// Killing the show tween with complete true first jumps alpha to 1, then fades to 0. A
        /// non-null hideTween means a hide fade is already running, so repeated calls do nothing.
        /// base.Hide runs only when the fade completes.
        /// </summary>
        public override void Hide(Action<GameObject, Action> transition = null)
        {
            if (showTween != null)
            {
                showTween.Kill(true);
            }

            if (hideTween == null)
            {
                hideTween = canvasGroup
                    .DOFade(0f, 0.3f)
                    .OnComplete(() =>
                    {
                        hideTween = null;
                        base.Hide();
                    })
                    .SetEase(Ease.Linear);
            }
        }

        public void SetSelectedBtnStatus(bool isActive)
        {
            selected.SetActiveSafe(isActive);
        }

        public void SetLocationIcon(int locationPosition)
        {
            // Existing icons are destroyed before the new one is added. When no location matches,
            // the holder is left empty.
            foreach (Transform child in _iconHolder.transform)
            {
                GameObject.Destroy(child.gameObject);
            }

            var locationInfo = Models.Lobby.LocationsAssetConfig.Instance.LocationAssetsByPosition(locationPosition);

            if (locationInfo == null)
            {
                return;
            }

            Instantiate(locationInfo.smallIcon, _iconHolder);
        }

        public void SetSelectBtnStatus(bool isActive)
        {
            selectBtn.SetActiveSafe(isActive);
        }

        /// <summary>
        /// level goes straight to the image fill, where 0 is empty and 1 is full. It defaults to 0.
        /// </summary>
        public void SetUnlockBtnStatus(bool isActive, float level = 0)
        {
            unlockButton.gameObject.SetActive(isActive);
            unlockProgress.fillAmount = level;
        }

        public void HideSelectButtons()
        {
            selected.SetActiveSafe(false);
            selectBtn.SetActiveSafe(false);
            unlockButton.SetActiveSafe(false);
        }
    }
}
