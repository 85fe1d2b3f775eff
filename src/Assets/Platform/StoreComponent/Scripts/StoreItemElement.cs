/*
 * Holds one product's display and pricing data; Store.ReceivingStores fills it and StoreItem.Init
 * reads it.
 */
using System;

namespace Assets.Platform.StoreComponent.Scripts {
    [Serializable]
    public class StoreItemElement
    {
        public string ProductName;
        public string GooglePlayId, ItunesId, CoinText, DisplayName;
        public float Price, OldPrice;
    }
}
