/*
 * Keeps the current booster product list for the shop and answers cost, SKU, affordability and
 * purchase requests from it. Init must run first. It wires the models and, each time the current
 * user id or a Lobby/FindRoom game state changes, reloads the store and the item data. The lobby
 * uses the "in_game" store, and FindRoom uses the current location's boosters store. A purchase
 * first uses a free booster the user holds; otherwise it deducts coins locally and calls the
 * store's BuyAndUse. Product lookups read boosters.Value, so they depend on a store having been
 * loaded.
 */
using System;
using System.Linq;
using Assets.Platform.WebApi.DTO;
using Assets.Scripts.Helpers;
using Assets.Scripts.Models.Common;
using Assets.Scripts.Models.Lobby;
using Assets.Scripts.WebApi.Models;
using Controller;
using Model;
using UniRx;
using UnityEngine;
using Zenject;
using SKLoaderInstaller = Assets.Scripts.SKLoaderInstaller;
using StoreService = Assets.Platform.WebApi.StoreService;

namespace Core
{
    public class ShopContext : MonoBehaviour, IShopContext, IContextComponent
    {
        private GameSessionModel _sessionModel;
        private ItemsModel _itemsModel;
        private LobbyModel _lobbyModel;
        private UsersModel _usersModel;
        private ICoreProvider _core;
        /// <summary>
        /// Filled by Zenject injection; Init overwrites _userService from the SKLoaderInstaller
        /// container.
        /// </summary>
        [Inject] private StoreService _storeService;
        [Inject] private Assets.Platform.WebApi.ItemsService _itemsService;
        [Inject] private SkUserService _userService;
        [Inject] private ItemsHelper _itemsHelper;

        /// <summary>
        /// Holds the products of whichever store Init last loaded; ProductsObservable pushes each
        /// new array to listeners.
        /// </summary>
        private ReactiveProperty<Product[]> boosters = new ReactiveProperty<Product[]>();
        public IObservable<Product[]> ProductsObservable => boosters.AsObservable();

        public float GetBoosterCost(BoosterType boosterType)
        {
            var product = GetBoosterProductByType(boosterType);
            // Cost is the first price item's amount as a float; the lookup throws when no matching
            // product exists.
            return (float)product.PriceItems.First().Amount;
        }

        private Product GetBoosterProductByType(BoosterType boosterType)
        {
            var boosterTypeName = GetBoosterTypeName(boosterType);
            // A product matches when it is priced in items and its custom "type" field equals the
            // booster's type name.
            var product = boosters.Value.FirstOrDefault(
                p => p.Currency == SkuCurrency.Items && (string)p.ProductCustomFields["type"] == boosterTypeName);
            if (product == null) throw new Exception("Sku not gound in store");
            return product;
        }

        /// <summary>
        /// Maps each booster to its store type string; any other value gives an empty string, which
        /// the lookup then fails to match.
        /// </summary>
        private string GetBoosterTypeName(BoosterType boosterType)
        {
            switch (boosterType)
            {
                case BoosterType.Hint:
                    return "hint";
                case BoosterType.Joker:
                    return "joker";
                case BoosterType.Magnet:
                    return "magnet";
                case BoosterType.Undo:
                    return "undo";
                default:
                    return string.Empty;
            }
        }

        public string GetBoosterSkuId(BoosterType boosterType)
        {
            var product = GetBoosterProductByType(boosterType);

            return product?.SkuId;
        }

        public bool CanUseBooster(BoosterType boosterType)
        {
            // The request is used only to carry the SKU id into the product search below.
            PurchaseRequest purchaseRequest = new PurchaseRequest()
            {
                Provider = PaymentProvider.Internal,
                SkuId = this.GetBoosterSkuId(boosterType),
            };

            var usersModel = _core.GetModel<UsersModel>();
            // The profile comes from the session's MyUser id; with no such user the method returns
            // false.
            var currentUserProfile = usersModel.GetUserById(_sessionModel.MyUser.Value);

            var profile = currentUserProfile?.Value;

            if (profile == null)
            {
                return false;
            }

            // A free booster makes the booster usable whatever the coin balance.
            if (profile.HaveFreeBooster(_itemsModel.GetBoosterItemId(boosterType)))
            {
                return true;
            }

            var localCoinsCount = profile.GetCoins();

            var product = boosters.Value.FirstOrDefault(
                p => p.Currency == SkuCurrency.Items && p.SkuId == purchaseRequest.SkuId);

            // Affordable when the first price item's amount is no more than the coins held; for
            // example, a price of 50 with 50 coins gives true.
            var result = product != null && product.PriceItems.First().Amount <= localCoinsCount;

            return result;
        }

        public bool BuyBooster(BoosterType boosterType, Action<bool> onPurchaseComplete)
        {
            PurchaseRequest purchaseRequest = new PurchaseRequest()
            {
                Provider = PaymentProvider.Internal,
                SkuId = this.GetBoosterSkuId(boosterType)
            };
              
            var usersModel = _core.GetModel<UsersModel>();
            var currentUserProfile = usersModel.GetUserById(_sessionModel.MyUser.Value);

            var profile = currentUserProfile?.Value;

            if (profile != null)
            {
                var localCoinsCount = profile.GetCoins();
            
                var product = boosters.Value.FirstOrDefault(
                    p => p.Currency == SkuCurrency.Items && p.SkuId == purchaseRequest.SkuId);

                // The free-booster check and removal act on the current user: one unit is removed
                // locally, UseItem is sent with amount 1, and true is returned before the server
                // replies.
                if (_usersModel.CurrentUser.Value.HaveFreeBooster(_itemsModel.GetBoosterItemId(boosterType)))
                {
                    var boosterItemId = _itemsModel.GetBoosterItemId(boosterType);
                    _usersModel.CurrentUser.Value.RemoveLocalFreeBooster(boosterItemId);
                    _userService.UseItem(new CountableItem()
                    {
                        Amount = 1,
                        ItemId = boosterItemId
                    }, o => { onPurchaseComplete(true); });
                    return true;
                }

                var haveCoinsForBuy = product != null && product.PriceItems.First().Amount <= localCoinsCount;
                
                var success = false;
                if (haveCoinsForBuy && profile != null)
                {
                    // Coins are reduced locally by the sum of all price item amounts before the
                    // store call; for example, a single price of 30 takes 100 coins to 70.
                    profile.ReduceCoins(product.PriceItems.Sum(i => i.Amount));
                    success = true;
                    // The callback gets the store's Success flag once the purchase observable
                    // emits.
                    MakePurchase(purchaseRequest).Subscribe(result => { onPurchaseComplete(result.Success); });
                }

                // When the booster cannot be afforded, the callback runs at once with false.
                if (!success)
                {
                    onPurchaseComplete(false);
                }

                // The return value reports affordability, not the store's result.
                return haveCoinsForBuy;
            }

            // Without a profile, the method returns false and the callback is never called.
            return false;
        }

        private IObservable<PurchaseResult> MakePurchase(PurchaseRequest purchaseRequest)
        {
            return _storeService.BuyAndUse(purchaseRequest);
        }

        public void Init(ICoreProvider Core)
        {
            _core = Core;
            _sessionModel = Core.GetModel<GameSessionModel>();
            _itemsModel = Core.GetModel<ItemsModel>();
            _lobbyModel = Core.GetModel<LobbyModel>();
            _usersModel = Core.GetModel<UsersModel>();

            _userService = SKLoaderInstaller.DiContainer.Resolve<SkUserService>();

            var currentUserIdStream = _usersModel.CurrentUser.Where(user => user != null)
                .Select(user => user.UserId);

            var gameStateStream = _sessionModel.GameState
                .Where(state => state == EGameState.Lobby || state == EGameState.FindRoom);

            // CombineLatest emits only after both streams have produced a value, then again on any
            // change to either; pairs with an empty user id are dropped.
            var userIdToGameStateStream = currentUserIdStream
                .CombineLatest(gameStateStream,
                    (userId, state) => new UserIdToGameState() { UserId = userId, State = state })
                .Where(userIdToState => !string.IsNullOrEmpty(userIdToState.UserId));

            userIdToGameStateStream.Subscribe(userIdToState =>
            {                     
                string storeId = "in_game";
                if (userIdToState.State == EGameState.FindRoom)
                {
                    // Finding a room switches to the boosters store of the current location, which
                    // must be set by then.
                    storeId = _lobbyModel.CurrentLocation.Dto.BoostersStoreId;
                }

                _storeService.GetStores(ss =>
                {
                    // A null store list is ignored, so the previous products stay in place.
                    if (ss == null) return;
                    
                    // A store matches on either its type or its id equal to storeId.
                    var store = ss.FirstOrDefault(s =>s.StoreType == storeId || s.Id == storeId);
                    if (store != null)
                    {
                        // Forces a notification even when the array reference did not change, so
                        // listeners always refresh.
                        boosters.SetValueAndForceNotify(store.Products);
                    }
                });
                
                _itemsService.GetAll(itemsList =>
                {
                    // Item data is paired with the inventory of the user whose id triggered this
                    // reload.
                    _itemsModel.SetData(itemsList, _usersModel.GetUserById(userIdToState.UserId).Value.Inventory);
                    _itemsHelper.SetData(itemsList);
                });

            });
        }
    }
}
