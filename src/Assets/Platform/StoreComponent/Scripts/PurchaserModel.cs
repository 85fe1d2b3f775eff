/*
 * Acts as the Unity IAP listener and routes purchases: Items products go straight to StoreService,
 * while USD products go through Unity IAP and then server receipt verification. Only one USD
 * purchase may be pending. The pending callback and the sku id persisted in PlayerPrefs are set by
 * BuyUsdProduct and cleared when ProcessPurchase gets the server reply, when OnPurchaseFailed
 * runs, or when the model is not initialized. USD purchases and restores need OnInitialized to
 * have supplied the controller first. Each step is reported through reportingService as started,
 * succeed, failed, canceled or error.
 */
using System;
using System.Collections.Generic;
using Assets.Platform;
using Assets.Platform.Common;
using Assets.Platform.WebApi;
using Assets.Platform.WebApi.DTO;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Purchasing;
using Zenject;

namespace Assets.Platform.StoreComponent.Scripts
{
    public class PurchaserModel : IStoreListener
    {
        /// <summary>
        /// Set only in OnInitialized; IsInitialized requires both this and the extension provider
        /// to be non-null.
        /// </summary>
        private IStoreController m_StoreController; // The Unity Purchasing system.
        private IExtensionProvider m_StoreExtensionProvider; // The store-specific Purchasing subsystems.

        /// <summary>
        /// Raised only after the server confirms a receipt, before the pending callback runs.
        /// </summary>
        public EventHandler<PurchaserEventArgs> PurchaseSuccessfulCompleted;

        private readonly StoreService _storeService;
        private readonly ReportingService reportingService;
        /// <summary>
        /// Non-null exactly while a USD purchase is pending; it also serves as the guard against
        /// starting a second one.
        /// </summary>
        private Action<PurchaseResult> buyUsdProductCallback;

        private readonly UniqueProductsGuidsKeeper _uniqueProductsGuidsKeeper;

        /// <summary>
        /// Stored in PlayerPrefs, so the value survives an app restart; ProcessPurchase reads it to
        /// tag the receipt with a sku id, and an empty string means nothing is pending.
        /// </summary>
        private static string BuyUsdProductSkuId
        {
            set { PlayerPrefs.SetString("buyUsdProductSkuID", value); }
            get { return PlayerPrefs.GetString("buyUsdProductSkuID", string.Empty); }
        }

        public PurchaserModel(UniqueProductsGuidsKeeper uniqueProductsGuidsKeeper, StoreService storeService, ReportingService reportingService)
        {
            _uniqueProductsGuidsKeeper = uniqueProductsGuidsKeeper;
            _storeService = storeService;
            this.reportingService = reportingService;
        }

        private bool IsInitialized()
        {
            return m_StoreController != null && m_StoreExtensionProvider != null;
        }

        /// <summary>
        /// Dispatches on currency. For any currency other than Usd or Items, only an error is
        /// logged and the callback is never invoked.
        /// </summary>
        public void BuyProduct(Assets.Platform.WebApi.DTO.Product product, Action<PurchaseResult> callback, Dictionary<string, object> customData = null)
        {
            switch (product.Currency)
            {
                case SkuCurrency.Usd:
                    BuyUsdProduct(product.SkuId, callback);
                    break;

                case SkuCurrency.Items:
                    BuyProductInternal(product.SkuId, callback, customData);
                    break;

                default:
                    Debug.LogError($"[PurchaserModel][BuyProduct] Unknown value product.Currency={product.Currency}");
                    break;
            }
        }

        /// <summary>
        /// Sends no receipt and uses the Internal provider, so the server alone decides the
        /// outcome; customData is passed through only on this path.
        /// </summary>
        public void BuyProductInternal(string skuId, Action<PurchaseResult> callback, Dictionary<string, object> customData = null)
        {
            var purchaseRequest = new PurchaseRequest()
            {
                SkuId = skuId,
                Provider = PaymentProvider.Internal,
                Receipt = null,
                Data = customData
            };

            _storeService.FulfillPurchase(purchaseRequest, callback);
        }

        /// <summary>
        /// The guard checks the field, not the callback argument, so a null callback passes it, but
        /// the request then does not block later purchases.
        /// </summary>
        public void BuyUsdProduct(string skuId, Action<PurchaseResult> callback)
        {
            if (buyUsdProductCallback == null)
            {
                buyUsdProductCallback = callback;
                // The sku is saved before InitiatePurchase because the store result arrives later,
                // in ProcessPurchase, which has no other source for it.
                BuyUsdProductSkuId = skuId;
                reportingService.Report("purchase/started", new
                {
                    skuId = skuId,
                    appVersion = Application.version,
                });

                if (IsInitialized())
                {
                    // Maps the server sku to the GUID registered as the Unity product id; several
                    // skus sharing one store id resolve to the same GUID.
                    var guid = _uniqueProductsGuidsKeeper.GetGuidBySkuId(skuId);
                    var product = m_StoreController.products.WithID(guid);

                    // If the look up found a product for this device's store and that product is ready to be sold ... 
                    if (product != null && product.availableToPurchase)
                    {
                        // The preloader is hidden again in ProcessPurchase or OnPurchaseFailed.
                        if(Application.platform != RuntimePlatform.Android)
                            MNP.ShowPreloader(string.Empty, "Initiating Purchase");

                        Debug.Log(string.Format("[PurchaserModel] Purchasing product asychronously: '{0}' skuId={1}", product.definition.id, skuId));
                        // ... buy the product. Expect a response either through ProcessPurchase or OnPurchaseFailed asynchronously.
                        m_StoreController.InitiatePurchase(product);
                    }
                    // Otherwise ...
                    else
                    {
                        var purchseNotPossibleMsg = "Not purchasing product, either is not found or is not available for purchase";
                        SystemPopup.Alert("Buy product Fail", "Product is not available", "OK", () => { });
                        Debug.LogError($"[PurchaserModel] BuyUsdProduct: FAIL. skuId={skuId} msg: {purchseNotPossibleMsg}");
                        reportingService.Report("purchase/failed", new
                        {
                            skuId = skuId,
                            appVersion = Application.version,
                        });
                    }
                }
                else
                {
                    // When the model is not initialized, the user gets a popup and the callback
                    // receives null; clearing the callback and the saved sku afterwards lets the
                    // next purchase start.
                    HandleUninitializedPurchase();
                    Debug.LogError($"[PurchaserModel] BuyUsdProduct FAIL. Not initialized. skuId={skuId}");
                    reportingService.Report("purchase/failed", new
                    {
                        skuId = skuId,
                        appVersion = Application.version,
                    });
                    if (buyUsdProductCallback != null)
                    {
                        buyUsdProductCallback(null);
                        buyUsdProductCallback = null;
                        BuyUsdProductSkuId = string.Empty;
                    }
                }
            }
            else
            {
                // A second request while one is pending gets null at once, and the pending
                // purchase's callback and sku are left untouched.
                reportingService.Report("purchase/error", new
                {
                    skuId = skuId,
                    message = "You have another purchase in progress... For some reason, currently we can't proccess async purchase ...",
                    appVersion = Application.version,
                });
                Debug.LogError("[PurchaserModel] You have another purchase in progress...\nFor some reason, currently we can't proccess async purchase ...");
                callback?.Invoke(null);
            }
        }

        private void HandleUninitializedPurchase()
        {
            SystemPopup.Alert("Buy product Fail", "Please Log in Google Play and try again", "OK", () => { });
        }


        // Restore purchases previously made by this customer. Some platforms automatically restore purchases, like Google. 
        // Apple currently requires explicit purchase restoration for IAP, conditionally displaying a password prompt.
        public void RestorePurchases()
        {
            if (!IsInitialized())
            {
                Debug.LogError("[PurchaserModel] RestorePurchases FAIL. Not initialized.");
                return;
            }

            // If we are running on an Apple device ... 
            if (Application.platform == RuntimePlatform.IPhonePlayer ||
                Application.platform == RuntimePlatform.OSXPlayer)
            {
                Debug.Log("[PurchaserModel] RestorePurchases started ...");

                // Begin the request to the underlying Apple platform store to restore transactions.
                var apple = m_StoreExtensionProvider.GetExtension<IAppleExtensions>();
                // Restored transactions are delivered through ProcessPurchase; the lambda only
                // logs the boolean result of the restore request.
                if (apple != null)
                {
                    apple.RestoreTransactions((result) =>
                    {
                        Debug.Log("[PurchaserModel] RestorePurchases continuing: " + result + ". If no further messages, no purchases available to restore.");
                    });
                }
            }
            else
            {
                Debug.Log("[PurchaserModel] RestorePurchases FAIL. Not supported on this platform. Current = " + Application.platform);
            }
        }


        /// <summary>
        /// Called when Unity IAP is ready to make purchases.
        /// </summary>
        public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
        {
            Debug.Log("[PurchaserModel] OnInitialized: PASS");

            // Storing both references is what makes IsInitialized true; nothing else sets them.
            m_StoreController = controller;
            m_StoreExtensionProvider = extensions;
        }

        public void OnInitializeFailed(InitializationFailureReason error)
        {
            // After a failure the references stay null, so later USD purchases take the
            // not-initialized branch in BuyUsdProduct.
            SystemPopup.Alert("Initialization failed", error.ToString(), "OK", () => { });
            Debug.Log($"[PurchaserModel] OnInitializeFailed InitializationFailureReason:" + error.ToString());
        }

        /// <summary>
        /// Called by Unity IAP for each completed store transaction, including restored ones. It
        /// hides the preloader and sends the receipt to the server; the outcome is delivered later,
        /// in the FulfillPurchase callback.
        /// </summary>
        public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs args)
        {
            MNP.HidePreloader();

            Debug.Log($"[PurchaserModel] ProcessPurchase: definition.id = '{args.purchasedProduct.definition.id}', StoreId = '{args.purchasedProduct.definition.storeSpecificId}', hasReceipt = '{args.purchasedProduct.hasReceipt}', transactionId = '{args.purchasedProduct.transactionID}'");

            // A product without a receipt is acknowledged as Complete without contacting the
            // server.
            if (args.purchasedProduct.hasReceipt)
            {
                var purchase = new PurchaseRequest();
                // The provider comes from the running platform: Android maps to Google, iPhone and
                // OSX to Itunes, and anything else, such as the editor, to Internal.
                if (Application.platform == RuntimePlatform.Android)
                    purchase.Provider = PaymentProvider.Google;
                else if (Application.platform == RuntimePlatform.IPhonePlayer || Application.platform == RuntimePlatform.OSXPlayer)
                    purchase.Provider = PaymentProvider.Itunes;
                else
                    purchase.Provider = PaymentProvider.Internal;

                purchase.Receipt = args.purchasedProduct.receipt;
                // The sku comes from the persisted pending value, not from args; a transaction
                // arriving with nothing pending sends an empty string.
                purchase.SkuId = BuyUsdProductSkuId;

                _storeService.FulfillPurchase(purchase, (PurchaseResult result) =>
                {
                    Debug.Log($"[PurchaserModel] FulfillPurchase: Purchase verification on server. SkuID={BuyUsdProductSkuId} Success = {result.Success}");

                    if (!result.Success)
                    {
                        SystemPopup.Alert("Fail", $"Product: '{args.purchasedProduct.definition.id}'. Can't verify purchase on server.", "OK", () => { });
                        reportingService.Report("purchase/failed", new
                        {
                            skuId = purchase.SkuId,
                            appVersion = Application.version,
                        });
                    }
                    else
                    {
                        // Subscribers are notified before the success report and the analytics
                        // event.
                        if (PurchaseSuccessfulCompleted != null)
                            PurchaseSuccessfulCompleted(this, new PurchaserEventArgs { Product = args.purchasedProduct, Result = result });
                        
                        reportingService.Report("purchase/succeed", new
                        {
                            skuId = purchase.SkuId,
                            appVersion = Application.version,
                        });
                        
                        // Revenue event: localizedPrice is turned into text by string
                        // concatenation, and the currency is the store's ISO code.
                        var eventValues = new Dictionary<string, string>();
                        eventValues.Add("af_revenue", args.purchasedProduct.metadata.localizedPrice + "");
                        eventValues.Add("af_content_type", "Coins");
                        eventValues.Add("af_content_id", purchase.SkuId);
                        eventValues.Add("af_currency", args.purchasedProduct.metadata.isoCurrencyCode);
                        AppsFlyer.trackRichEvent("af_purchase", eventValues);
                    }

                    // The callback receives the server result on both success and failure, whereas
                    // OnPurchaseFailed passes null.
                    if (buyUsdProductCallback != null)
                    {
                        buyUsdProductCallback(result);
                        buyUsdProductCallback = null;
                        BuyUsdProductSkuId = string.Empty;
                    }
                });
            }
            // Complete is returned at once, before the server replies, so Unity IAP finishes the
            // transaction whatever the verification outcome.
            return PurchaseProcessingResult.Complete;
        }
    

        /// <summary>
        /// Called when a purchase fails.
        /// </summary>
        public void OnPurchaseFailed(UnityEngine.Purchasing.Product product, PurchaseFailureReason failureReason)
        {
            MNP.HidePreloader();
            
            var message = $"Product: '{product.definition.storeSpecificId}', PurchaseFailureReason: {failureReason}";
            // A user cancellation gets a fixed reassuring text; other reasons show the store id
            // and the reason.
            if (failureReason == PurchaseFailureReason.UserCancelled)
            {
                SystemPopup.Alert("Purchase Cancelled", "The purchase attempt has been canceled. You will not be charged.", "OK", () => { });
            }
            else
            {
                SystemPopup.Alert("Purchase Cancelled", message, "OK", () => { });
            }
            Debug.Log(String.Format($"[PurchaserModel] OnPurchaseFailed: FAIL. " + message));
            
            // A cancellation is reported as purchase/canceled rather than purchase/failed, keyed
            // by the GUID product id, not the sku.
            if (failureReason == PurchaseFailureReason.UserCancelled)
            {
                reportingService.Report("purchase/canceled", new
                {
                    skuId = product.definition.id,
                    appVersion = Application.version,
                });
            }
            else
            {
                reportingService.Report("purchase/failed", new
                {
                    skuId = product.definition.id,
                    appVersion = Application.version,
                });
            }
            // Null tells the caller that no server result exists; clearing the callback and the
            // saved sku allows a new purchase.
            if (buyUsdProductCallback != null)
            {
                buyUsdProductCallback(null);
                buyUsdProductCallback = null;
                BuyUsdProductSkuId = string.Empty;
            }
            
        }
    }

    /// <summary>
    /// Carries the Unity product together with the server's verification result to
    /// PurchaseSuccessfulCompleted handlers.
    /// </summary>
    public class PurchaserEventArgs : EventArgs
    {
        public UnityEngine.Purchasing.Product Product;
        public PurchaseResult Result;
    }
}
