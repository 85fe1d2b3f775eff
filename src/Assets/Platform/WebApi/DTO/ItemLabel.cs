/*
 * Label DTO with an id and name, used in ItemViewModel.Labels.
 */
namespace Assets.Platform.WebApi.DTO
{
    public class ItemLabel
    {
        public ItemLabel() { }

        public string Id { get; set; }

        public string Name { get; set; }
    }
}
