/*
 * Item DTO with labels, an ItemType, a list of CountableItem contents, and CustomFields for extra
 * values read through GetValue.
 */
using System.Collections.Generic;

namespace Assets.Platform.WebApi.DTO
{
    public class ItemViewModel : ICustomFields
    {
        public ItemViewModel() { }

        public string Id { get; set; }

        public string Name { get; set; }

        public string ImageId { get; set; }

        public List<ItemLabel> Labels { get; set; }

        public ItemType Type { get; set; }

        public List<CountableItem> Content { get; set; }

        public Dictionary<string, object> CustomFields { get; set; }
    }
}
