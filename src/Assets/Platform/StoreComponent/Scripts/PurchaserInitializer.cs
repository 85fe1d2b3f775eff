/*
 * Loads the store list once the platform reports ready, and starts image downloads for the
 * lobby-coins products. Awake creates the shared CustomStoresManager and finds the Store panel
 * among the children, including inactive ones. Start waits for a true PlatformReady value and
 * requests the stores. The callback hands the list to the manager and passes each downloaded
 * sprite to the Store panel through ReceiveSprite. StoreItem reads StoresManager to reach the
 * purchaser, so Awake must run before any purchase.
 */
using System;
using System.Collections.Generic;
using Assets.Platform.WebApi;
using Assets.Platform.WebApi.DTO;
using UnityEngine;
using Zenject;
using UniRx;
using Assets.Platform.ImageCacher;

namespace Assets.Platform.StoreComponent.Scripts {
    public class PurchaserInitializer : MonoBehaviour {
        [Inject] private StoreService _storeService;
        [Inject] private AuthService _authService;
        [Inject] private ImagesService _imagesService;
        [Inject] private ReportingService _reportingService;
        [Inject] private PlatformMain _platformMain;
        [Inject] private WebImageCacher _imageCacher;

        private Assets.Platform.StoreComponent.Scripts.Store _store;
        private CustomStore _lobbyCoinsStore;
        private CustomStoresManager _storesManager;
        
        public CustomStoresManager StoresManager => _storesManager;
        
        void Awake()
        {
            _store = GetComponentInChildren<Assets.Platform.StoreComponent.Scripts.Store>(true);
            _storesManager = new CustomStoresManager(_storeService, _reportingService);
        }

        private void Start()
        {
            _platformMain.PlatformReady.Subscribe(successed => {
                if (successed) {
                    _storeService.GetStores(ReceivingStores);
                }
            });
        }

        private void ReceivingStores(List<Assets.Platform.WebApi.DTO.Store> stores)
        {
            _storesManager.SetStroresList(stores);
            // Images are requested only on the first call, while _lobbyCoinsStore is still null;
            // later store lists still update the manager but start no new downloads.
            if (_lobbyCoinsStore == null) {
                _lobbyCoinsStore = _storesManager.GetStore(Store.LOBBY_COINS);
                if (_lobbyCoinsStore.Store != null) {
                    foreach (Product product in _lobbyCoinsStore.Store.Products) {
                        if (!string.IsNullOrEmpty(product.ImageId)) {
                            // The foreach variable is a fresh variable on each iteration, so each
                            // callback sends its own product's ImageId.
                            _imageCacher.GetImage(product.ImageId).Subscribe(s => {
                                _store.ReceiveSprite(product.ImageId, s);
                            });
                        }
                    }
                }
            }
        }
    }
}
