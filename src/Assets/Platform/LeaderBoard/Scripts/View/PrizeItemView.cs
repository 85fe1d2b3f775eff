/*
 * Renders one row of the prize table for a given index: the place label, the prize amount, and a
 * prize image and currency icon fetched through WebImageCacher. Each Reload first disposes the
 * previous image subscriptions, so a recycled item does not receive a sprite requested for an
 * older index. Indexes whose prize image failed to load are remembered in useDefaultSprite. Later
 * reloads of those indexes show the bundled cup sprite without asking the cacher again.
 */
namespace Assets.Platform.LeaderBoard.Scripts.View
{
    using System;
    using Assets.Platform.Common;
    using Assets.Platform.ImageCacher;
    using Assets.Platform.WebApi.DTO;
    using RenbeVik.InfinityScrollView;
    using System.Collections.Generic;
    using UniRx;
    using UnityEngine;
    using UnityEngine.UI;
    using Zenject;

    public class PrizeItemView : InfinityBaseItem
    {
        [Inject] private LeaderBoard leaderBoard;

        [SerializeField] private Text placeText;
        [SerializeField] private Text prizeText;
        [SerializeField] private Image prizeImage;
        [SerializeField] private Sprite[] cups;
        [SerializeField] private Sprite emptySprite;
        [SerializeField] private Image coinsImage;
        [SerializeField] private Sprite coinsSpriteDefault;
        private Sprite prizeSpriteDefault;
        [Inject] private WebImageCacher _imageCacher;
        [SerializeField] private string placeRichTextColor = "yellow";
        [SerializeField] private string coinCountRichTextColor = "yellow";
        /// <summary>
        /// The format receives the color as {0} and the coin count, formatted with LongToStr, as
        /// {1}.
        /// </summary>
        [SerializeField] private string prizeTextFormat = "PRIZE  <color={0}>{1}</color>";
        [SerializeField] private bool isPrizeTextShortForm = true;
        private System.IDisposable _prizeDisposer;
        private System.IDisposable _coinsDisposer;
        /// <summary>
        /// Keyed by row index, not by image id; the code only ever sets an entry to true.
        /// </summary>
        private Dictionary<int, bool> useDefaultSprite = new Dictionary<int, bool>();

        /// <summary>
        /// Starts at -1 so the first Reload always clears the prize image.
        /// </summary>
        private int oldIndex = -1;

        public override void Reload(InfinityScrollView infinity, int index)
        {
            base.Reload(infinity, index);

            if (_prizeDisposer != null)
                _prizeDisposer.Dispose();

            if (_coinsDisposer != null)
                _coinsDisposer.Dispose();

            var prize = leaderBoard.GetDefaultLeaderBoardPrizeByIndex(index);
            var place = prize.Place;
            var prizeCoins = leaderBoard.GetDefaultLeaderBoardPrizeCoinsByIndex(index);

            var placeTxt = place.ToString();
            // A place of 0 is shown as a range from the prize count to 100, with the plural label.
            // For example, with five prizes the text reads PLACES 5-100 in the place color.
            if (place == 0)
            {
                Debug.LogWarning("Hardcoded value 100!!!! Need ask Morgan about LB capacity in LB model....");
                placeTxt = leaderBoard.DefaultLeaderBoard.Prizes.Count + "-" + 100;
            }

            placeText.text = "PLACE" + (place == 0 ? "S" : string.Empty) + "  <color=" + placeRichTextColor + ">" + placeTxt + "</color>";
            prizeText.text = string.Format(prizeTextFormat, coinCountRichTextColor, prizeCoins.LongToStr(isPrizeTextShortForm));

            // emptySprite is shown only when the item has moved to a different index; reloading
            // the same index keeps the current sprite until the new one arrives.
            if (index != oldIndex)
                prizeImage.sprite = emptySprite;

            prizeSpriteDefault = GetDefaultPrizeImage(index);

            bool useDefault = false;
            // TryGetValue leaves useDefault false for any index with no entry.
            useDefaultSprite.TryGetValue(index, out useDefault);

            if (useDefault)
                prizeImage.sprite = prizeSpriteDefault;

            // When ImageId is empty and no fallback has been recorded, the image is not set here,
            // so it stays as it was (emptySprite after an index change).
            if (!string.IsNullOrEmpty(prize.ImageId) && !useDefault)
            {
                _prizeDisposer = _imageCacher.GetImage(prize.ImageId)
                                .Subscribe(sprite =>
                                {
                                    if (sprite)
                                    {
                                        prizeImage.sprite = sprite;
                                    }
                                    else
                                    {
                                        // The lambda captures the Reload argument, so the failure
                                        // is recorded for the row that made the request.
                                        useDefaultSprite[index] = true;
                                        prizeImage.sprite = prizeSpriteDefault;
                                    }
                                });
            }

            // The currency icon is fetched again on every Reload and starts from emptySprite each
            // time.
            coinsImage.sprite = emptySprite;
            var currencyImageId = leaderBoard?.CurrencyImageId;
            if (!string.IsNullOrEmpty(currencyImageId))
                _coinsDisposer = _imageCacher.GetImage(currencyImageId)
                    .Subscribe(s =>
                    {
                        coinsImage.sprite = s ?? coinsSpriteDefault;
                    });

            oldIndex = index;
        }

        /// <summary>
        /// Rows 0 to 2 each get their own cup and every later row shares cups[3], so the cups array
        /// needs at least four entries.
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
