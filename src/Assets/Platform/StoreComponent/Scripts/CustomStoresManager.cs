/*
 * Takes the server's store list, builds the product GUID map and a single PurchaserModel from it,
 * registers every USD product with Unity IAP and starts IAP initialization. GetStore then pairs a
 * requested store with that shared purchaser. SetStroresList must run before GetStore can return a
 * real store, and each call replaces the keeper and purchaser and raises StoresReady and
 * StoresReadyObservable again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Platform.WebApi;
using Assets.Platform.WebApi.DTO;
using UniRx;
using UnityEngine;
using UnityEngine.Purchasing;

namespace Assets.Platform.StoreComponent.Scripts
{
    public class CustomStoresManager
    {
        public const string EmptyPayoutDefinitionData = "will_be_set_on_purchase";
        private PurchaserModel purchaser;
        private UniqueProductsGuidsKeeper _uniqueProductsGuidsKeeper;
        private List<Assets.Platform.WebApi.DTO.Store> allStores;

        private readonly StoreService storeService;
        private readonly ReportingService reportingService;

        public CustomStoresManager(StoreService storeService,ReportingService reportingService)
        {
            this.storeService = storeService;
            this.reportingService = reportingService;
        }

        /// <summary>
        /// Starts false; it is set with SetValueAndForceNotify, so subscribers are notified on
        /// every SetStroresList call, even when the value is already true.
        /// </summary>
        private readonly BoolReactiveProperty _storesReadyObservable = new BoolReactiveProperty(false);
        public IReadOnlyReactiveProperty<bool> StoresReadyObservable => _storesReadyObservable;

        public void SetStroresList(List<Assets.Platform.WebApi.DTO.Store> stores)
        {
            Debug.Log($"[CustomStoresManager] SetStroresList stores.Count={stores.Count}");
            allStores = stores;
            // The keeper is built from the same list before the purchaser, because the purchaser
            // needs it later to turn sku ids into the GUID product ids registered below.
            _uniqueProductsGuidsKeeper = new UniqueProductsGuidsKeeper(stores);
            purchaser = new PurchaserModel(_uniqueProductsGuidsKeeper, storeService, reportingService);
            var builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());

            foreach (var store in stores)
            {
                foreach (var product in store.Products)
                {
                    // Only USD products are registered with Unity IAP; Items products are bought
                    // through the server alone.
                    if (product.Currency == SkuCurrency.Usd)
                    {
                        // This platform test must match the one in UniqueProductsGuidsKeeper,
                        // which keys its map by the same id; otherwise GetGuidByStoreId logs a
                        // warning and returns null.
                        var skuId = Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.WindowsEditor
                            ? product.GooglePlayId
                            : product.ItunesId;

                        var guid = _uniqueProductsGuidsKeeper.GetGuidByStoreId(skuId);
                        // The Unity product id is the generated GUID, while both store-specific
                        // ids are attached, so the active store finds the product by its own id.
                        builder.AddProduct(guid, ProductType.Consumable,
                            new IDs
                            {
                                {
                                    product.ItunesId,
                                    AppleAppStore.Name
                                },
                                {
                                    product.GooglePlayId,
                                    GooglePlay.Name
                                },
                            });

                        Debug.Log($"[CustomStoresManager] product.SkuId={product.SkuId} <b>({guid})</b> ItunesId={product.ItunesId} GooglePlayId={product.GooglePlayId} (purchaser)");
                    }
                }
            }

            // Initialization is asynchronous: PurchaserModel.OnInitialized or OnInitializeFailed
            // is called later.
            UnityPurchasing.Initialize(purchaser, builder);

            // Both notifications fire right after initialization starts, before IAP has reported
            // success, so "ready" here means the store list is set.
            StoresReady(this, EventArgs.Empty);
            _storesReadyObservable.SetValueAndForceNotify(true);
        }

        /// <summary>
        /// Depends only on the store list having been set, not on IAP initialization.
        /// </summary>
        public bool IsStoresReady => allStores != null;

        public CustomStore GetStore(string storeType)
        {
            Assets.Platform.WebApi.DTO.Store store = null;

            if (allStores != null)
            {
                store = allStores.FirstOrDefault(s => s.StoreType == storeType);

                if (store == null)
                    Debug.LogWarning($"[CustomStoresManager] Can't find storeType:{storeType}");

                // Falls back to the first store after the warning; on an empty list First throws
                // InvalidOperationException.
                if (store == null)
                    store = allStores.First();
            }
            else
            {
                // On this path the returned CustomStore holds a null store and a null purchaser.
                Debug.LogError($"[CustomStoresManager] Stores not received yet!!!");
            }

            return new CustomStore(store, purchaser);
        }

        /// <summary>
        /// The empty default delegate lets StoresReady be raised with no subscribers without a null
        /// check.
        /// </summary>
        public event EventHandler StoresReady = delegate { };
    }
}
