/*
 * Wraps three authenticated store endpoints on ServerWebApi: listing stores, fulfilling a purchase
 * and the BuyAndUse call. The first two report through callbacks, while BuyAndUse returns an
 * observable of PurchaseResult for the caller to subscribe to.
 */
namespace Assets.Platform.WebApi
{
    #region
    
    using System;
    using System.Collections.Generic;

    using Core;

    using DTO;

    using Assets.Platform.LeaderBoard.Scripts;

    using UniRx;

    #endregion

    public class StoreService : ServerWebApi
    {
        public void GetStores(Action<List<Store>> callback)
        {
            const string path = "stores/GetStores";
            RequestAuth(path, callBack: callback);
        }

        public void FulfillPurchase(PurchaseRequest purchase, Action<PurchaseResult> callback)
        {
            const string path = "stores/FulfillPurchase";
            RequestAuth(path, purchase, callback);
        }

        public IObservable<PurchaseResult> BuyAndUse(PurchaseRequest purchase)
        {
            const string path = "stores/BuyAndUse";
            return RequestAuthObservable<PurchaseResult, PurchaseRequest>(path, purchase);
        }
    }
}
