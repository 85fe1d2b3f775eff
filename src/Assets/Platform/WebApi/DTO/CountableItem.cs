/*
 * Pairs an item id with a decimal amount.
 */
namespace Assets.Platform.WebApi.DTO
{
    public class CountableItem
    {
        public string ItemId { get; set; }

        public decimal Amount { get; set; }
    }
}
