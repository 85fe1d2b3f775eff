/*
 * Fills the win or loss popup from the leaderboard each time it is enabled: the place, the prize
 * coins, a prize image and a currency icon. Each image comes from the image cacher when an id is
 * given. It falls back to a default sprite when the id is empty or the fetch gives no sprite.
 */
namespace Assets.PlatformLocalAssets.Leaderboards
{
    using System;

    using Assets.Platform.Common;
    using Assets.Platform.ImageCacher;
    using Assets.Platform.LeaderBoard.Scripts;

    using UniRx;

    using UnityEngine;
    using UnityEngine.UI;

    using Zenject;

    public class WinLostPopupKS : MonoBehaviour
    {

        [SerializeField]
        private Text prizeAmountText;

        [SerializeField]
        private Text placeText;

        [SerializeField]
        private Image prizeImage;

        [SerializeField]
        private Sprite[] cups;

        [SerializeField]
        private Sprite emptySprite;
        [SerializeField]
        private Image coinsImage;
        [SerializeField]
        private Sprite coinsSpriteDefault;

        private Sprite prizeSpriteDefault;

        [Inject]
        private LeaderBoard leaderBoard;

        [Inject]
        private WebImageCacher _imagecCacher;

        private IDisposable _prizeDisposer;
        private IDisposable _coinsDisposer;

        private void OnEnable()
        {
            // OnEnable can run many times; disposing here keeps a fetch from an earlier showing
            // from setting sprites now.
            if (_prizeDisposer != null) _prizeDisposer.Dispose();
            if (_coinsDisposer != null) _coinsDisposer.Dispose();
            //place position
            int place = leaderBoard.WinPlace;
            prizeAmountText.text = TextTools.LongToStr(leaderBoard.WinPrizeCoins, false);
            placeText.text = "YOUR PLACE: " + (place).ToString();

            // Place is 1-based while the cup index is 0-based: place 1 gives cups[0], and place 4
            // and beyond give cups[3].
            prizeSpriteDefault = GetDefaultPrizeImage(place - 1);

            // Both images start empty so an earlier result is not seen while the fetches run.
            prizeImage.sprite = emptySprite;
            coinsImage.sprite = emptySprite;
            string imageId = leaderBoard.WinImageId;
            if (!string.IsNullOrEmpty(imageId))
            {
                _prizeDisposer = _imagecCacher.GetImage(imageId).Subscribe(s => prizeImage.sprite = s ?? prizeSpriteDefault);
            }
            else
            {
                prizeImage.sprite = prizeSpriteDefault;
            }

            string coinsImageId = leaderBoard.CurrencyImageId;
            if (!string.IsNullOrEmpty(coinsImageId))
            {
                _coinsDisposer = _imagecCacher.GetImage(coinsImageId).Subscribe(s => coinsImage.sprite = s ?? coinsSpriteDefault);
            }
            else
            {
                coinsImage.sprite = coinsSpriteDefault;
            }
        }

        private Sprite GetDefaultPrizeImage(int index)
        {
            if (index < 3)
            {
                return cups[index];
            }
            else
            {
                return cups[3];
            }
        }
    }
}
