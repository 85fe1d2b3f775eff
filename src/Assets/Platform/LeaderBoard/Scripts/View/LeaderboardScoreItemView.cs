/*
 * Fills one leaderboard row with the position, name, formatted score, avatar and currency icon.
 * The row is filled either through Reload, when the infinite scroll view recycles the item for an
 * index, or directly when another view passes in a score model. Avatars load asynchronously
 * through the SpriteLoader singleton. Any earlier request is stopped, and the callback compares
 * its URL with the row's current model, so an image that arrives late for an earlier user is not
 * shown on a recycled row. The currency icon is requested from WebImageCacher on each update until
 * one load succeeds; after that the item keeps the loaded sprite.
 */
using System;
using Assets.Platform.Common;
using Assets.Platform.ImageCacher;
using Assets.Platform.WebApi.Core;
using Assets.Platform.WebApi.DTO;
using RenbeVik.InfinityScrollView;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace Assets.Platform.LeaderBoard.Scripts.View
{
    public class LeaderboardScoreItemView : InfinityBaseItem
    {
        [SerializeField] private Sprite spriteDefault;
        [SerializeField] private Text userPositionText;
        [SerializeField] private Text userNameText;
        [SerializeField] private Text coinsAmountText;
        [SerializeField] private Image Avatar;
        [SerializeField] private Sprite emptySprite;
        [SerializeField] private Image coinsImage;
        [SerializeField] private Sprite coinsSpriteDefault;
        [Inject] private LeaderBoard leaderBoard;
        private string oldUserAvatar;
        private string urlAvatar = string.Empty;
        [Inject] private WebImageCacher _imagecCacher;
        private Coroutine currCoroutine;
        private LeaderboardScoreViewModel currentLbUser;
        private bool isCoinsImageLoaded = false;

        public override void Reload(InfinityScrollView _infinity, int _index)
        {
            base.Reload(_infinity, _index);

            // Index is set by base.Reload, so the model is looked up by the item's position in the
            // list.
            var user = leaderBoard.GetDefultLeaderBoardUserByIndex(Index);
            UpdateFromScoreDTO(user, _index);
        }

        public void OnClickItem()
        {
            Debug.Log("OnItemClick index=" + (Index + 1));
        }

        public void UpdateFromScoreDTO(LeaderboardScoreViewModel lbUser, int? index = null)
        {
            currentLbUser = lbUser;
            userPositionText.text = lbUser.Position.ToString();
            userNameText.text = lbUser.UserName;
            coinsAmountText.text = TextTools.LongToStr(lbUser.Score, true);
            urlAvatar = lbUser.UserAvatar;

            // oldUserAvatar holds the URL last requested; when the URL has not changed, the load
            // is skipped and the current sprite stays in place.
            if (string.IsNullOrEmpty(urlAvatar))
            {
                Avatar.sprite = spriteDefault;
            }
            else if (oldUserAvatar != urlAvatar)
            {
                Avatar.sprite = spriteDefault;

                StopAllCoroutines();
                if (currCoroutine != null)
                {
                    Singleton<SpriteLoader>.Instance.StopCoroutine(currCoroutine);
                    currCoroutine = null;
                }
                currCoroutine = Singleton<SpriteLoader>.Instance.GetSprite(lbUser.UserAvatar, (sprite, url) =>
                {
                    if (sprite)
                    {
                        if (url == currentLbUser.UserAvatar)
                        {
                            Avatar.sprite = sprite;
                        }
                    }
                    else
                    {
                        Avatar.sprite = spriteDefault;
                    }
                });
            }
            if (!isCoinsImageLoaded)
            {
                coinsImage.sprite = emptySprite;
                var currencyImageId = leaderBoard.CurrencyImageId;
                if (!String.IsNullOrEmpty(currencyImageId))
                    _imagecCacher.GetImage(currencyImageId)
                        .Subscribe(s =>
                        {
                            // A null result shows coinsSpriteDefault and leaves isCoinsImageLoaded
                            // false, so the next update shows emptySprite again and requests the
                            // icon once more.
                            coinsImage.sprite = s ?? coinsSpriteDefault;
                            isCoinsImageLoaded = s != null;
                        });
            }
            // Recorded after the load has started, so the next call with the same URL does not
            // start another load.
            oldUserAvatar = lbUser.UserAvatar;
        }
    }
}
