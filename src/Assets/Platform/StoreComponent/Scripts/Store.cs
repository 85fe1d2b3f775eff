/*
 * Drives the lobby-coins store panel: it fills a fixed set of StoreItem slots from store data,
 * plays open and close animations and sounds, and reports open and close events. Start waits for
 * the platform store manager to signal readiness, then passes the lobby-coins store to
 * ReceivingStores. Sprites arriving through ReceiveSprite replace the serialized default icons,
 * but only in slots filled after the sprite arrives. Closing triggers the Hide animation and
 * deactivates the object 0.1 s later, and OnEnable replays Show on the next activation.
 */
using Assets.Platform.WebApi;
using Assets.Platform.WebApi.DTO;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Zenject;
using UniRx;
using System.Linq;
using Assets.Platform.SimpleSound.Scripts;

namespace Assets.Platform.StoreComponent.Scripts
{
	[RequireComponent(typeof(Animator))]
	public class Store : MonoBehaviour
	{
		#region Private fields

		private Animator animator;

		#endregion

		[SerializeField]
		private Sprite[] itemCoinIcons;

		[SerializeField]
		private Text storeTitleLabel;

		[SerializeField]
		private TMPro.TextMeshProUGUI storeTitleLabelTextMeshPro;


		/// <summary>
		/// Key of the lobby-coins store; PurchaserInitializer and StoreItem use it to look up the
		/// same store.
		/// </summary>
		public static string LOBBY_COINS = "lobby_coins";

        private StoreService storeService;
		private SimpleSoundHelper soundHelper;
		private ReportingService reportingService;

		private StoreItem[] storeItems;

		private string storeTypeID;

		/// <summary>
		/// Downloaded sprites keyed by product ImageId; ReceiveSprite writes them and
		/// ReceivingStores reads them when it fills the slots.
		/// </summary>
		private Dictionary<string, Sprite> downloadedCoinIcons;
		
		private PlatformMain platformMain;
		
		private PlatformUserService platformUserService;

		#region Dependency injection methods

		[Inject]
		public void Construct(
			PlatformMain platformMain,
			StoreService storeService,
			SimpleSoundHelper simpleSoundHelper,
			ReportingService reportingService,
			Assets.Platform.WebApi.PlatformUserService platformUserService)
		{
			this.platformMain = platformMain;
			this.storeService = storeService;
			this.soundHelper = simpleSoundHelper;
			this.reportingService = reportingService;
			this.platformUserService = platformUserService;
		}
		#endregion
		void Awake()
		{
			animator = GetComponent<Animator>();
			storeItems = GetComponentsInChildren<StoreItem>();
			// ReceiveSprite may already have created the dictionary, because an inactive panel
			// does not run Awake until it is first activated; this check keeps those sprites.
			if (downloadedCoinIcons == null)
				downloadedCoinIcons = new Dictionary<string, Sprite>();
		}
		private void Start()
		{
			platformMain.StoreManager.StoresReadyObservable.Subscribe(result=>{
				if(result)
					ReceivingStores(platformMain.StoreManager.GetStore(LOBBY_COINS).Store);
			});
		}
		private void OnEnable()
		{
			animator.SetTrigger("Show");
			soundHelper.PlayTableOpen(1.0f);
		}
		private void Update()
		{
			// Update runs only while the panel is active, so Escape closes only an open store.
			if (Input.GetKeyDown(KeyCode.Escape))
				CloseDialog();			
		}
		private void ReceivingStores(Assets.Platform.WebApi.DTO.Store store)
		{
			var elements = new List<StoreItemElement>();
			if (store != null)
            {
				if (storeTitleLabel != null)
					storeTitleLabel.text = store.Title.ToUpper();
				if (storeTitleLabelTextMeshPro != null)
					storeTitleLabelTextMeshPro.text = store.Title.ToUpper();

				storeTypeID = store.StoreTypeId;

				// The open report is sent when store data arrives, not on each OnEnable.
				OpenDialogReport ();
				// The slots drive the loop: products beyond the number of slots are not shown, and
				// each slot without a product is destroyed. For example, 6 slots and 4 products
				// fill slots 0 to 3 and destroy slots 4 and 5.
				for (int i = 0; i < storeItems.Length; ++i)
				{
					if(i < store.Products.Length) {
						
						Product product = store.Products[i];
						var element = new StoreItemElement();
						var imageText = product.Description;
						// Without a description, the label shows the first item's amount with
						// thousands separators, so 25000 becomes "25,000".
						if(string.IsNullOrEmpty(product.Description)) {
							imageText = StoreUtils.IntToStrWithSeparator((int)product.Items.FirstOrDefault().Amount);
						}
						element.ProductName = product.SkuId;
						element.CoinText = imageText;
						element.DisplayName = product.DisplayName;
						element.GooglePlayId = product.GooglePlayId;
						element.ItunesId = product.ItunesId;
					
						element.Price = (float)product.Price;
						// A missing original price becomes 0, which StoreItem.Init treats as no
						// old price and hides.
						element.OldPrice = (float)product.OriginalPrice.GetValueOrDefault();	
						elements.Add(element);
					
						if(i < storeItems.Length) {
							var item = storeItems[i];
							var img = itemCoinIcons[i];
							// The null-coalescing keeps ContainsKey from getting a null key when a
							// product has no image id; a matching downloaded sprite replaces the
							// default icon.
							if(downloadedCoinIcons.ContainsKey(product.ImageId ?? string.Empty)) {
								img = downloadedCoinIcons[product.ImageId];
							}
							item.Init(element, img);
						}
					}else {
						Destroy(storeItems[i].gameObject);
					}
                }
            }
		}

		/// <summary>
		/// Creates the dictionary lazily because this can be called before Awake. A null sprite is
		/// ignored, and a repeated id overwrites the stored sprite.
		/// </summary>
		public void ReceiveSprite(string id, Sprite sprite) {
			if (downloadedCoinIcons == null) {
				downloadedCoinIcons = new Dictionary<string, Sprite>();
			}
			
			if (sprite != null) {
				downloadedCoinIcons[id] = sprite;
			}
		}
		public void OpenDialogReport()
		{
			// The profile is fetched through a callback, so storeTypeID is read when that callback
			// runs.
			platformUserService.GetProfile(userProfile =>
			{
				reportingService.Report("store/opened", new
				{
					balance = userProfile.Wallet,
					store_type_id = storeTypeID,
					app_version = Application.version
				});
			});
		}

		public void CloseDialog() //method for CLOSE button
		{
			soundHelper.PlayButtonTap(1.0f);
			animator.SetTrigger("Hide");
			// The coroutine lets the Hide animation start before the object is deactivated, while
			// the close report is sent immediately.
			StartCoroutine(CloseDelay());
			
			reportingService.Report("store/closed", new
			{
				store_type_id = storeTypeID,
				app_version = Application.version
			});
		}

		IEnumerator CloseDelay()
		{
			soundHelper.PlayTableClose(1.0f);
			// Deactivating after 0.1 s stops Update and lets OnEnable replay Show next time.
			yield return new WaitForSeconds(0.1f);
			this.gameObject.SetActive(false);
		}
	}
}
