/*
 * Fills the win popup each time it is enabled, using the place, prize amount, prize image and
 * currency icon from the injected LeaderBoard. Subscriptions from the previous showing are
 * disposed first, so their late results cannot overwrite the new content. Both images start as
 * emptySprite. Each is then replaced by the cacher's result, or by a bundled sprite when the id is
 * empty or the load returns null.
 */
using System;
using Assets.Platform.Common;
using Assets.Platform.ImageCacher;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace Assets.Platform.LeaderBoard.Scripts.View
{
    [RequireComponent(typeof(PopupGenericAnimation))]
    public class WinLostPopup : MonoBehaviour
    {
        [Inject] private LeaderBoard _leaderBoard;
        [Inject] private WebImageCacher _imagecCacher;
        [SerializeField] private Text prizeAmountText;
        [SerializeField] private Text placeText;
        [SerializeField] private Image prizeImage;
        [SerializeField] private Sprite[] cups;
        [SerializeField] private Sprite emptySprite;
        [SerializeField] private Image coinsImage;
        [SerializeField] private Sprite coinsSpriteDefault;
        private Sprite _prizeSpriteDefault;

        private IDisposable _prizeDisposer;
        private IDisposable _coinsDisposer;

        private void OnEnable()
        {
            if (_prizeDisposer != null)
                _prizeDisposer.Dispose();
            if (_coinsDisposer != null)
                _coinsDisposer.Dispose();

            var place = _leaderBoard.WinPlace;

            prizeAmountText.text = _leaderBoard.WinPrizeCoins.LongToStr(false);
            placeText.text = "YOUR PLACE: <color=yellow>" + place + "</color>";

            // Place is 1-based, so place 1 maps to cups[0] and places 4 and above map to cups[3].
            _prizeSpriteDefault = GetDefaultPrizeImage(place - 1);
            prizeImage.sprite = emptySprite;
            coinsImage.sprite = emptySprite;
            var imageId = _leaderBoard.WinImageId;
            if (!string.IsNullOrEmpty(imageId))
                _prizeDisposer = _imagecCacher.GetImage(imageId)
                        .Subscribe(s =>
                        {
                            prizeImage.sprite = s ?? _prizeSpriteDefault;
                        });
            else
                prizeImage.sprite = _prizeSpriteDefault;

            var currencyImageId = _leaderBoard.CurrencyImageId;
            if (!string.IsNullOrEmpty(currencyImageId))
                _coinsDisposer = _imagecCacher.GetImage(currencyImageId)
                    .Subscribe(s =>
                    {
                        coinsImage.sprite = s ?? coinsSpriteDefault;
                    });
            else
                coinsImage.sprite = coinsSpriteDefault;
        }

        /// <summary>
        /// The cups array needs at least four entries; indexes 3 and above all share the last cup.
        /// </summary>
        private Sprite GetDefaultPrizeImage(int index)
        {
            if (index < 3) return cups[index];
            else
            {
                return cups[3];
            }
        }
    }
}
