/*
 * States of the CatchTheLight mini game: started or finished.
 */
namespace Assets.Platform.MiniGames.CatchTheLight.Scripts
{
    public enum CatchTheLightState
    {
        Started,
        Finished
    }
}
