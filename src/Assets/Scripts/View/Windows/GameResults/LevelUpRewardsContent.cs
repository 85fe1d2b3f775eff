/*
 * Shows level-up rewards one card at a time and counts through them as the player presses collect.
 * SetBonusItems clones a hidden template card for each reward and fills in its sprite, name and
 * amount through ItemsHelper callbacks. It then reveals only the front card. Each collect press
 * grows and fades the current card and reveals the next one. _currentItem is a 1-based position
 * into _allBonuses that the click handler and the label update share; once it reaches _totalItems,
 * the next press raises OnAllCollected instead.
 */
using Assets.Platform.Common;
using Assets.Platform.WebApi.DTO;
using Assets.Scripts.Helpers;
using DG.Tweening;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace Assets.Scripts.View.Windows.GameResults
{
    public class LevelUpRewardsContent : MonoBehaviour
    {
        #region Serialized Fields

        [SerializeField] private Text _counterLabel;
        [SerializeField] private Text _nameLabel;
        [SerializeField] private Button _collectButton;
        [SerializeField] private LevelUpBonusItem _levelUpBonusItem;
        [SerializeField] private Image _glowImage;
        [SerializeField] private GameObject _iddleParticle;

        #endregion

        #region Private Fields

        /// <summary>
        /// Cards in display order. The list is reversed after creation, so index 0 holds the card
        /// made for the last reward.
        /// </summary>
        private List<LevelUpBonusItem> _allBonuses;
        private int _totalItems;
        /// <summary>
        /// 1-based position of the card on show. It is 0 only when there are no rewards.
        /// </summary>
        private int _currentItem;
        private ItemsHelper _itemsHelper;
        private Tweener _iddleTween;

        #endregion

        public event EventHandler OnAllCollected;

        #region Unity Lifecycle

        private void Start()
        {
            _collectButton.onClick.AddListener(() => OnCollectButtonClick());
        }

        private void OnDestroy()
        {
            _collectButton.onClick.RemoveAllListeners();
        }

        #endregion

        #region Public Methods

        public void PlayIddleAnimations()
        {
            _glowImage.color = new Color(1f, 1f, 1f, 0f);
            // Fades the glow from transparent to opaque over 2 seconds and back, looping
            // int.MaxValue times, so it runs until StopIddleAnimations kills the tween.
            _iddleTween = _glowImage.DOFade(1, 2).SetLoops(int.MaxValue, LoopType.Yoyo);

            _iddleParticle.SetActive(true);
        }

        public void StopIddleAnimations()
        {
            // Kills the tween stored by PlayIddleAnimations and hides the particle object.
            _iddleTween.Kill();
            _iddleParticle.SetActive(false);
        }

        public void SetBonusItems(CountableItem[] levelUpBonuses)
        {
            if (_itemsHelper == null)
            {
                _itemsHelper = SKLoaderInstaller.DiContainer.Resolve<ItemsHelper>();
            }

            // Cards from a previous call are destroyed so that repeated calls do not pile up
            // copies under this transform.
            if (_allBonuses != null && _allBonuses.Count > 0)
            {
                foreach (LevelUpBonusItem item in _allBonuses)
                {
                    Destroy(item.gameObject);
                }
            }

            _allBonuses = new List<LevelUpBonusItem>();
            _totalItems = levelUpBonuses.Length;
            // Starts at 1 when there is at least one reward and at 0 for an empty array; with no
            // rewards the label reads "0 / 0" and the name stays empty.
            _currentItem = Math.Min(_totalItems, 1);

            // The template is switched on while copies are made so each copy starts active, then
            // switched off after the loop so only the copies can show.
            _levelUpBonusItem.gameObject.SetActive(true);

            for (int i = 0; i < levelUpBonuses.Length; i++)
            {
                CountableItem item = levelUpBonuses[i];
                GameObject instance = SKLoaderInstaller.DiContainer.InstantiatePrefab(_levelUpBonusItem.gameObject, transform);
                LevelUpBonusItem newBonusItem = instance.GetComponent<LevelUpBonusItem>();
                _allBonuses.Add(newBonusItem);

                // Sprite and name are filled in through callbacks, so they may arrive after this
                // method returns; the amount label is set right away.
                _itemsHelper.GetItemImage(item.ItemId, (sprite) =>
                {
                    newBonusItem.SetSprite(sprite);
                }, true);
                _itemsHelper.GetItem(item.ItemId, (it) =>
                {
                    newBonusItem.ItemName = it.Name;
                });
                newBonusItem.SetAmountLabelText("X " + item.Amount.LongToStr());
                // Every card starts hidden; only the front card is revealed below.
                newBonusItem.gameObject.SetActive(false);
            }

            _levelUpBonusItem.gameObject.SetActive(false);
            // Reversing puts at index 0 the card created last, which is the last sibling under
            // this transform and so is drawn on top.
            _allBonuses.Reverse();

            if (_allBonuses.Count > 0)
            {
                _allBonuses[0].gameObject.SetActive(true);
            }

            UpdateBottomText();
        }

        private void UpdateBottomText()
        {
            _counterLabel.text = _currentItem + " / " + _totalItems;
            // Takes the name of the card at the current 1-based position, showing whatever
            // ItemName holds at this moment.
            _nameLabel.text = _currentItem > 0 ? _allBonuses[_currentItem - 1].ItemName : string.Empty;
        }

        private void OnCollectButtonClick()
        {
            var soundHelper = SKLoaderInstaller.DiContainer.Resolve<SimpleSoundHelperKS>();
            soundHelper.PlayLevelUpItemCollect();

            // Example with 3 rewards: the first press moves 1 to 2, scales card 0 to 2x over 1 s
            // while fading it out over 0.5 s, shows card 1 and sets "2 / 3". At "3 / 3" the next
            // press raises OnAllCollected. With no rewards, the first press raises it at once.
            if (_currentItem < _totalItems)
            {
                _currentItem++;

                var sequence = DOTween.Sequence();

                sequence.Append(_allBonuses[_currentItem - 2].transform.DOScale(2, 1f));
                sequence.Insert(0, _allBonuses[_currentItem - 2].GetComponent<CanvasGroup>().DOFade(0, 0.5f));

                _allBonuses[_currentItem - 1].gameObject.SetActive(true);
                UpdateBottomText();
            }
            else if (OnAllCollected != null)
            {
                OnAllCollected.Invoke(this, EventArgs.Empty);
            }
        }

        #endregion
    }
}
