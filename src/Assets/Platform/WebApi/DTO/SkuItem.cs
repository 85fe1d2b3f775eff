/*
 * A countable item with an optional original amount, used for Product.PriceItems.
 */
namespace Assets.Platform.WebApi.DTO
{
    public class SkuItem : CountableItem
    {
        public decimal? OriginalAmount { get; set; }
    }
}
