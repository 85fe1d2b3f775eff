/*
 * Resolves and holds the sprite for one currency id. Init stores the id, then fetches all items,
 * finds the one with that id, gets its image URL from ImagesService and loads the sprite through
 * SpriteLoader. Icon stays null until the item list arrives, then holds emptySprite while the
 * image loads, and finally the loaded sprite or currencyIconDefault.
 */
using System.Linq;
using Assets.Platform.Common;
using Assets.Platform.WebApi;
using Assets.Platform.WebApi.DTO;
using Assets.Platform.WebApi.Core;
using UnityEngine;
using Zenject;

namespace Assets.Platform.Currency
{
    public class CurrencyIconHelper : MonoBehaviour
    {
        [SerializeField] private Sprite emptySprite;
        [SerializeField] private Sprite currencyIconDefault;

        private string currencyId;
        private string currencyImageUrl;

        private Sprite currencyIcon;

        private  ItemsService  itemsService;
        private ImagesService imagesService;

        [Inject]
        public void Construct(ItemsService itemsService, ImagesService imagesService)
        {
            this.itemsService = itemsService;
            this.imagesService = imagesService;
        }

        public Sprite Icon
        {
            get
            {
                // The property only logs a warning when Init hasn't run. It still returns whatever
                // is stored, which may be null.
                if (string.IsNullOrEmpty(currencyId))
                {
                    Debug.LogWarning("CurrencyManager not initialized!");
                }

                return currencyIcon;
            }
        }

        public string CurrencyId
        {
            get
            {
                if (string.IsNullOrEmpty(currencyId))
                {
                    Debug.LogWarning("CurrencyManager not initialized!");
                }

                return currencyId;
            }
        }

        public void Init(string currencyId)
        {
            Debug.Log("CurrencyManager init! currencyID=" + currencyId);
        
            this.currencyId = currencyId;

            // The lookup runs only while no URL has been found. Once a URL is known, a later Init
            // call changes CurrencyId but keeps the old icon. If the item was never found, every
            // Init call repeats the lookup.
            if (string.IsNullOrEmpty(currencyImageUrl))
            {
                itemsService.GetAll(items =>
                {
                    var currencyItem = items.FirstOrDefault(i => i.Id == currencyId);
                    if (currencyItem != null)
                    {
                        currencyImageUrl = imagesService.GetImageUrl(currencyItem.ImageId);
                    }
                    else
                    {
                        Debug.LogWarning("[CurrencyManager] Can't find  currencyItem! Will be used default currency icon.");
                    }

                    // emptySprite stands in while the download is pending, so Icon isn't null
                    // during the load.
                    currencyIcon = emptySprite;
                    
                    if (string.IsNullOrEmpty(currencyImageUrl) == false)
                    {
                        SpriteLoader.Instance.GetSprite(currencyImageUrl, (sprite, url) =>
                        {
                            if (sprite)
                            {
                                currencyIcon = sprite;
                            }
                            else
                            {
                                currencyIcon = currencyIconDefault;
                            }
                        });
                    }
                    else
                    {
                        currencyIcon = currencyIconDefault;
                    }
                });
            }
        }
    }
}
