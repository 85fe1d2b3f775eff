using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Platform.WebApi.DTO;
using UnityEngine;
using UnityEngine.Purchasing;

namespace Assets.Platform.StoreComponent.Scripts
{
    /// <summary>
    ///  Это класс для хранения уникальных Guid для каждого Usd продукта
    ///  Когда мы подтверждаем покупку на сервере - мы получаем ProductId Usd продукта (googleId,appleId). Unity требует уникальных Id для каждого продукта (для
    ///  проверки получения денег) От чистого сердца хочется обойтись без этой традиции, но пока pipeline такой. Соответственно мы  генирируем Guid для каждого
    ///  продукта в одном экземпляре класса.
    ///  Далее, работаем с помощью методов GetGuidBySkuId GetGuidByStoreId
    /// </summary>
    public class UniqueProductsGuidsKeeper
    {
        /// <summary>
        /// Keyed by store ID, either the iTunes or the Google Play ID depending on platform. Each
        /// entry holds one GUID and every SKU that uses that store ID.
        /// </summary>
        Dictionary<string, GuidProductInfo> _uniqueSkuIds = new Dictionary<string, GuidProductInfo>();

        public UniqueProductsGuidsKeeper(List<Assets.Platform.WebApi.DTO.Store> stores)
        {
            foreach (var store in stores)
            foreach (var product in store.Products)
                if (product.Currency == SkuCurrency.Usd)
                {
                    if (Application.platform != RuntimePlatform.Android && Application.platform != RuntimePlatform.WindowsEditor)
                        if (_uniqueSkuIds.ContainsKey(product.ItunesId))
                            _uniqueSkuIds[product.ItunesId].AddSku(product.SkuId);
                        else
                            _uniqueSkuIds[product.ItunesId] = new GuidProductInfo(product.SkuId);
                    else if (_uniqueSkuIds.ContainsKey(product.GooglePlayId))
                        _uniqueSkuIds[product.GooglePlayId].AddSku(product.SkuId);
                    else
                        _uniqueSkuIds[product.GooglePlayId] = new GuidProductInfo(product.SkuId);
                }
        }

// возможно избыточный перебор. всегда должно вернуть тот же guid с которым изначально работали.
        public string GetGuidBySkuId(string sku)
        {
            // Linear scan across all entries. An unknown SKU gives a default pair with a null
            // Value, and line 784 then throws.
            var result =
                _uniqueSkuIds.FirstOrDefault(s => s.Value.IsContainsSku(sku));
            Debug.Log($"getFullSkuID: sku={sku} result:{result.Value}   (purchase)");
            return result.Value.Guid.ToString();
        }

        /// <summary>
        /// Returns null for an unknown store ID. That null is then passed as the product ID to
        /// AddProduct.
        /// </summary>
        public string GetGuidByStoreId(string storeId)
        {
            if (_uniqueSkuIds.ContainsKey(storeId))
            {
                return _uniqueSkuIds[storeId].Guid.ToString();
            }
            else
            {
                Debug.LogWarning("Something wrong... [GetFullSkuIdByStoreId] can't find full sku for storeId=" + storeId);
                return null;
            }
        }
    }

    class GuidProductInfo
    {
        /// <summary>
        /// Random per instance, so GUIDs change every time SetStroresList runs.
        /// </summary>
        public Guid Guid = Guid.NewGuid();
        private List<string> _skusId = new List<string>();

        public GuidProductInfo(string firstSkuId)
        {
            _skusId.Add(firstSkuId);
        }

        public void AddSku(string skuId)
        {
            _skusId.Add(skuId);
        }

        public bool IsContainsSku(string skuId)
        {
            return _skusId.IndexOf(skuId) >= 0;
        }
    }
}
