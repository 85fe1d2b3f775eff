/*
 * Level DTO with an XP amount. Bonus is a field that defaults to an empty array when the JSON
 * omits it.
 */
namespace Assets.Platform.WebApi.DTO
{
    public class Levels
    {
        public string Id { get; set; }

        public int Level { get; set; }

        public long Xp { get; set; }

        public CountableItem[] Bonus = new CountableItem[0];
    }
}
