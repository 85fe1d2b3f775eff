/*
 * Shows one store product in a slot and starts its purchase when BuyItem is called.
 * Store.ReceivingStores calls Init with a StoreItemElement and an icon. BuyItem buys that
 * element's ProductName through the lobby-coins purchaser, reached via
 * PurchaserInitializer.StoresManager, so Init must run first.
 */
using Assets.Platform.SimpleSound.Scripts;
using Assets.Platform.WebApi;
using Assets.Platform.WebApi.DTO;
using System.Globalization;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace Assets.Platform.StoreComponent.Scripts
{
	public class StoreItem : MonoBehaviour
	{
		[SerializeField]
		protected Image icon;

		[SerializeField]
		protected Text coinCount, freeCoinCount;
		
		[SerializeField]
		protected Text price;

		[SerializeField]
		protected Text oldPrice;

		protected Animator animator;

		[Inject]
		protected SimpleSoundHelper soundHelper;
		
		protected StoreItemElement item;
		protected PurchaserInitializer purchaserInitializer;
		
		void Awake()
		{
			animator = GetComponent<Animator>();
			// Takes the first active PurchaserInitializer found in the scene.
			purchaserInitializer = FindObjectOfType<PurchaserInitializer>();
		}
		void OnEnable()
		{
			if (animator != null)
			{
				animator.SetTrigger("Show");
			}
		}

		public void Init(StoreItemElement item, Sprite iconSprite)
		{
			this.item = item;

			if (icon != null)
			{
				icon.sprite = iconSprite;
			}

			if (coinCount != null)
			{
				coinCount.text = item.CoinText;
			}

			if (freeCoinCount != null)
			{
				freeCoinCount.text = item.DisplayName;
			}

			if (price != null)
			{
				// Prices use US-dollar formatting regardless of the device locale, so 4.99 becomes
				// "$4.99".
				price.text = item.Price.ToString("C", new CultureInfo("en-US"));
			}

			if (oldPrice != null)
			{
				oldPrice.text = item.OldPrice.ToString("C", new CultureInfo("en-US"));
			}

			// The display-name label is hidden when DisplayName is null or empty.
			if (freeCoinCount != null)
			{
				freeCoinCount.gameObject.SetActive(!string.IsNullOrEmpty(item.DisplayName));
			}

			if (oldPrice != null)
			{
				// OldPrice is 0 when the product has no original price, so the old-price label is
				// hidden.
				oldPrice.gameObject.SetActive(item.OldPrice > 0f);
			}
		}
		public void BuyItem()
		{
			soundHelper.PlayButtonTap(1.0f);

			var Purchaser = purchaserInitializer.StoresManager.GetStore(Store.LOBBY_COINS).Purchaser;
			// ProductName holds the product's SkuId, as set by Store.ReceivingStores.
			Purchaser.BuyUsdProduct(item.ProductName, result=>{
			});
		}
	}
}
