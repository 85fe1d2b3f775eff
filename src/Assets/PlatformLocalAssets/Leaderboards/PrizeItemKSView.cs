/*
 * Fills one recycled row of a leaderboard prize list for the index the scroll view hands to
 * Reload. Each Reload drops the image subscriptions from the row's previous use and writes the
 * place label and prize amount. It then shows either a downloaded prize image or a cup sprite
 * picked by index, and loads the currency icon. The row remembers which indices got no image from
 * the cacher, so a later Reload of those indices shows the cup at once.
 */
namespace Assets.PlatformLocalAssets.Leaderboards
{
    using System;
    using System.Collections.Generic;

    using Assets.Platform.Common;
    using Assets.Platform.ImageCacher;
    using Assets.Platform.LeaderBoard.Scripts;
    using Assets.Platform.WebApi.DTO;
    using RenbeVik.InfinityScrollView;
    using UniRx;
    using UnityEngine;
    using UnityEngine.UI;

    using Zenject;

    public class PrizeItemKSView : InfinityBaseItem
    {
        [SerializeField]
        private Text placeText;

        [SerializeField]
        private Text prizeText;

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

        private IDisposable _prizeDisposer;
        private IDisposable _coinsDisposer;

        private Sprite prizeSpriteDefault;

        /// <summary>
        /// Kept per row instance: an index is marked once its image request yields no sprite, and
        /// it stays marked.
        /// </summary>
        private Dictionary<int, bool> useDefaultSprite = new Dictionary<int, bool>();

        private int oldIndex = -1;

        [Inject]
        private LeaderBoard leaderBoard;

        [Inject]
        private WebImageCacher _imageCacher;
        
        public override void Reload(InfinityScrollView infinity, int index)
        {
            base.Reload(infinity, index);

            // Disposing first stops a download started for an earlier index from replacing this
            // index's sprites when it finishes.
            if (_prizeDisposer != null) _prizeDisposer.Dispose();
            if (_coinsDisposer != null) _coinsDisposer.Dispose();
            LeaderboardPrize lbp = leaderBoard.GetDefaultLeaderBoardPrizeByIndex(index);
            long place = lbp.Place;
            decimal prize = leaderBoard.GetDefaultLeaderBoardPrizeCoinsByIndex(index);
            string placeNumText = place.ToString();
            if (place == 0)
            {
                  Debug.LogWarning("Hardcoded value 100!!!! Need ask Jordan about LB capacity in LB model....");
                placeNumText = leaderBoard.DefaultLeaderBoard.Prizes.Count + "-100";
            }

            // Place 2 gives 2ND PLACE and place 5 gives 5TH PLACE. Place 0 shows a range starting
            // at the prize count, for example 7-100TH PLACE for seven prizes.
            placeText.text = placeNumText + (place == 1 ? "ST" : place == 2 ? "ND" : place == 3 ? "RD" : "TH") + " PLACE";
            prizeText.text = TextTools.LongToStr(prize, false);

            // Reloading the same index keeps the current sprite instead of flashing empty while
            // the image loads again.
            if (index != oldIndex)
            {
                prizeImage.sprite = emptySprite;
            }
            prizeSpriteDefault = GetDefaultPrizeImage(index);
            bool useDS;
            useDefaultSprite.TryGetValue(index, out useDS);
            if (useDS)
            {
                prizeImage.sprite = prizeSpriteDefault;
            }

            string imageId = lbp.ImageId;
            if (!string.IsNullOrEmpty(imageId) && !useDS)
            {
                _prizeDisposer = _imageCacher.GetImage(imageId).Subscribe(sprite =>
                {
                    if (sprite)
                    {
                        prizeImage.sprite = sprite;
                    }
                    else
                    {
                        useDefaultSprite[index] = true;
                        prizeImage.sprite = prizeSpriteDefault;
                    }
                });
            }

            // With no currency image id the icon stays empty; a fetch that returns no sprite shows
            // coinsSpriteDefault.
            coinsImage.sprite = emptySprite;
            string coinsImageId = null;
            if (leaderBoard != null)
            {
                coinsImageId = leaderBoard.CurrencyImageId;
            }
            if (!string.IsNullOrEmpty(coinsImageId))
            {
                _coinsDisposer = _imageCacher.GetImage(coinsImageId).Subscribe(s => coinsImage.sprite = s ?? coinsSpriteDefault);
            }

            oldIndex = index;
        }

        /// <summary>
        /// Indices 0 to 2 each get their own cup and every later index shares cups[3], so cups
        /// needs at least four sprites.
        /// </summary>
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
