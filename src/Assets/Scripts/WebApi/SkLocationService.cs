/*
 * Binds the generic location service to Location and adds nothing else.
 */
using Assets.Platform.WebApi;
using Assets.Scripts.WebApi.Models;

namespace Assets.Scripts.WebApi
{
    public class SkLocationService : BaseLocationService<Location>
    {
    }
}
