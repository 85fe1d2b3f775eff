/*
 * Fetches each mini game's configuration from its own authenticated Minigames endpoint and passes
 * the typed settings to a callback.
 */
using Assets.Platform.WebApi.Core;
using Assets.Platform.WebApi.DTO.MiniGames;
using Assets.Platform.WebApi.MiniGamesServices;

namespace Assets.Platform.WebApi.MiniGamesServices
{
    public class BonusGamesSettingsService : ServerWebApi
    {
        public void GetCatchTheLightConfig(System.Action<CatchTheLightSettings> callback)
        {
            RequestAuth("Minigames/GetCatchTheLightConfig", callBack: callback);
        }

        public void GetPickAboxConfig(System.Action<PickAboxSettings> callback)
        {
            RequestAuth("Minigames/GetPickAboxConfig", callBack: callback);
        }

        public void GetSpinWheelConfig(System.Action<SpinWheelSettings> callback)
        {
            RequestAuth("Minigames/GetSpinWheelConfig", callBack: callback);
        }

        /// <summary>
        /// Despite the method name, this calls "Minigames/GetSlotMachineConfig" and returns slot
        /// machine settings.
        /// </summary>
        public void GetSlotMachineWheelConfig(System.Action<SlotMachineSettings> callback)
        {
            RequestAuth("Minigames/GetSlotMachineConfig", callBack: callback);
        }

        /// <summary>
        /// The Dantes spin wheel settings reuse the spin wheel slot type for their slots.
        /// </summary>
        public void GetDantesSpinWheelConfig(System.Action<DantesSpinWheelSettings> callback)
        {
            RequestAuth("Minigames/GetDantesSpinWheelConfig", callBack: callback);
        }
    }
}
