/*
 * Keeps one list of item view models in a reactive property and answers lookups by id against it.
 * Lookups wait until a non-null list has been set. GetItemImage builds on GetItem: it picks an
 * image id for the found item and asks the injected web image cacher for the sprite. Until SetData
 * supplies a list, no callback passed to either method runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Platform.ImageCacher;
using Assets.Platform.WebApi.DTO;
using Facebook.Unity;
using UniRx;
using UnityEngine;
using Zenject;

namespace Assets.Scripts.Helpers
{
    public class ItemsHelper
    {
        [Inject] private WebImageCacher _webImageCacher;

        private readonly ReactiveProperty<List<ItemViewModel>> _allItems = new ReactiveProperty<List<ItemViewModel>>();

        public void SetData(List<ItemViewModel> allItems)
        {
            _allItems.Value = allItems;
        }
        
        /// <summary>
        /// Filters the property to non-null lists and takes the first one, so the callback runs
        /// exactly once. It runs at once if a list is already set, because ReactiveProperty emits
        /// its current value on subscribe, and otherwise when SetData first supplies a list. The
        /// item passed is null when no entry has a matching Id.
        /// </summary>
        public void GetItem(string itemId, Action<ItemViewModel> callBack)
        {
            _allItems
                .Where(list => list != null)
                .First()
                .Subscribe(itemsList =>
                {
                    ItemViewModel item = itemsList.FirstOrDefault(x => x.Id == itemId);
                    if (callBack != null)
                    {
                        callBack(item);
                    }
                });
        }

        /// <summary>
        /// A missing item reports null at once. Otherwise ImageId is used, or the "big_icon" custom
        /// field when requested and not empty.
        /// </summary>
        public void GetItemImage(string itemId, Action<Sprite> callBack, bool useBigImageIfPossible = false)
        {
            GetItem(itemId, item =>
            {
                if (item != null)
                {
                    var imageId = item.ImageId;
                    if (useBigImageIfPossible)
                    {
                        var bigImageId = item.CustomFields.GetValue<string>("big_icon");
                        if (!string.IsNullOrEmpty(bigImageId))
                        {
                            imageId = bigImageId;
                        }
                    }
                    // Null sprites from the cacher are filtered out, so for those the callback is
                    // not invoked.
                    _webImageCacher.GetImage(imageId).Where(x => x != null).Subscribe(sprite =>
                    {
                        if (callBack != null)
                        {
                            callBack(sprite);
                        }
                    });
                }
                else
                {
                    if (callBack != null)
                    {
                        callBack(null);
                    }
                }
            });
        }
    }
}
