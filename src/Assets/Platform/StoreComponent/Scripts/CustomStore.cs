using System;
using Assets.Platform.Common;
using Assets.Platform.WebApi.DTO;
using Newtonsoft.Json;
using UniRx;
using UnityEngine;
using UnityEngine.Purchasing;
using Zenject;
using Object = System.Object;

// класс который представляет 1 Store.
// внутри, ссылка на store с которым мы работаем и ссылка на purchaser
namespace Assets.Platform.StoreComponent.Scripts
{
    /// <summary>
    /// One store catalogue paired with the shared purchaser that buys from it. Store may be null
    /// when the catalogues have not arrived yet.
    /// </summary>
    public class CustomStore
    {
        private readonly PurchaserModel purchaser;
        private readonly Assets.Platform.WebApi.DTO.Store store;

        public CustomStore(Assets.Platform.WebApi.DTO.Store store, PurchaserModel purchaser)
        {
            this.store = store;
            this.purchaser = purchaser;
        }

        public Assets.Platform.WebApi.DTO.Store Store => store;
        public PurchaserModel Purchaser => purchaser;
    }
}
