/*
 * Handler type accepted by IHttpConnectionChecker.SetSlowConnectionHandler; it exposes only
 * TryShowAlert.
 */
namespace Assets.Platform.WebApi.Core
{
    public interface ISlowConnectionHandler
    {
        void TryShowAlert();
    }
}
