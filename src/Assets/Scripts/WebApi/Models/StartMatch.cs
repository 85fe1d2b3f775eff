/*
 * Request body for SkMatchService.StartMatch, naming the location to play.
 */
namespace Assets.Scripts.WebApi.Models
{
    public class StartMatch
    {
        public string LocationId { get; set; }
    }
}
