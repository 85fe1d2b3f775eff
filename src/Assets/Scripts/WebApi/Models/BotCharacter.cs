/*
 * Bot opponent description returned as StartMatchResult.Opponent, with display fields, a level and
 * an active avatar item id.
 */
namespace Assets.Scripts.WebApi.Models
{
    public class BotCharacter
    {
        public string Id { get; set; }

        public string Name { get; set; }

        public string Gender { get; set; }

        public string AvatarUrl { get; set; }

        public int Level { get; set; }

        public string ActiveAvatarItemId { get; set; }
    }
}
