using Assets.Platform.WebApi.Core;
using Assets.Platform.WebApi.DTO.MiniGames;
using Assets.Platform.WebApi.MiniGamesServices;

namespace Assets.Platform.WebApi.MiniGamesServices
{
    public class BonusGamesSettingsService : ServerWebApi
    {
        /// <summary>
        /// Each call loads one mini-game's configuration through an authenticated request.
        /// </summary>
        public void GetCatchTheLightConfig(System.Action<CatchTheLightSettings> callback)
        {
            RequestAuth("Minigames/GetCatchTheLightConfig", callback);
        }

        public void GetPickAboxConfig(System.Action<PickAboxSettings> callback)
        {
            RequestAuth("Minigames/GetPickAboxConfig", callback);
        }

        public void GetSpinWheelConfig(System.Action<SpinWheelSettings> callback)
        {
            RequestAuth("Minigames/GetSpinWheelConfig", callback);
        }

        public void GetSlotMachineWheelConfig(System.Action<SlotMachineSettings> callback)
        {
            // Route is GetSlotMachineConfig, although the method is named
            // GetSlotMachineWheelConfig.
            RequestAuth("Minigames/GetSlotMachineConfig", callback);
        }

        public void GetDantesSpinWheelConfig(System.Action<DantesSpinWheelSettings> callback)
        {
            RequestAuth("Minigames/GetDantesSpinWheelConfig", callback);
        }
    }
}
