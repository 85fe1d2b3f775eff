/*
 * A store product. It holds a SKU id, display text, an image id, a currency and a price with an
 * optional original price. Its granted items and price items are separate arrays. It also carries
 * per-store ids for iTunes and Google Play, and open custom-field maps for the SKU and the
 * product.
 */
using System.Collections.Generic;

namespace Assets.Platform.WebApi.DTO
{
    public class Product
    {
        public Product()
        {
        }


        public string SkuId { get; set; }

        public string Description { get; set; }

        public string DisplayName { get; set; }

        public string ImageId { get; set; }

        public SkuCurrency Currency { get; set; }

        public decimal Price { get; set; }

        public decimal? OriginalPrice { get; set; }

        public CountableItem[] Items { get; set; }

        public SkuItem[] PriceItems { get; set; }

        public string ItunesId { get; set; }

        public string GooglePlayId { get; set; }

        public Dictionary<string, object> SkuCustomFields { get; set; }

        public Dictionary<string, object> ProductCustomFields { get; set; }
    }
}
