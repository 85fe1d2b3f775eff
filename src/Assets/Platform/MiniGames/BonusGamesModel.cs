/*
 * Holds bonus mini-game settings and each location's saved progress for the client. The first time
 * the platform reports ready, UpdateSettings clears the per-game map and asks the services for the
 * general settings, each mini-game config and the user profile. Those results come back through
 * callbacks: they fill the map under fixed keys, raise add events for subscribers and replace the
 * cached progress. GetCustomSettings and SaveCustomSettings share one lazily created
 * BonusGamesProgress, and every save sends that whole object back to the user service.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using Assets.Platform.WebApi;
using Assets.Platform.WebApi.DTO;
using Assets.Platform.WebApi.MiniGamesServices;
using UniRx;
using Zenject;
using Assets.Platform.WebApi.DTO.MiniGames;

namespace Assets.Platform.MiniGames
{
    public class BonusGamesModel
    {
        /// <summary>
        /// This constructor leaves every service null and never subscribes to platform readiness,
        /// so no settings are ever loaded through it.
        /// </summary>
        public BonusGamesModel()
        {
            
        }
        
        /// <summary>
        /// Zenject uses this constructor because it carries the Inject attribute.
        /// </summary>
        [Inject]
        public BonusGamesModel(BonusGameService bonusGameService,
            BonusGamesSettingsService minigamesService,
            PlatformUserService platformUserService,
            PlatformMain platformMain)
        {
            _bonusGameService = bonusGameService;
            _minigamesService = minigamesService;
            _platformUserService = platformUserService;
            
            // Where plus First makes UpdateSettings run exactly once, on the first true readiness
            // value, and then the subscription completes.
            platformMain.PlatformReady
                .Where(isReady => isReady)
                .First()
                .Subscribe(isReady => UpdateSettings());
        }

        public ReactiveProperty<BonusGameSettings> GeneralSettings => _generalSettings;

        /// <summary>
        /// This stays false until the general settings callback has stored a non-null value.
        /// </summary>
        public bool IsBonusGamesEnabled
        {
            get
            {
                return _generalSettings.Value != null && _generalSettings.Value.Enabled;
            }
        }

        private readonly BonusGameService _bonusGameService;
        private readonly BonusGamesSettingsService _minigamesService;
        private readonly PlatformUserService _platformUserService;
        
        // Storing all mini games settings.
        private readonly ReactiveDictionary<string, IMiniGameSettings> _gamesSettings = new ReactiveDictionary<string, IMiniGameSettings>();
        /// <summary>
        /// The value stays null until the service callback started by UpdateSettings assigns it.
        /// </summary>
        private readonly ReactiveProperty<BonusGameSettings> _generalSettings = new ReactiveProperty<BonusGameSettings>();

        /// <summary>
        /// This starts as null, is replaced by the profile's stored progress when that arrives, and
        /// is created empty on first use if it is still null.
        /// </summary>
        private BonusGamesProgress _customSettings;

        /// <summary>
        /// Getting settings by bonusGameId.
        /// </summary>
        /// <param name="bonusGameId">Return settings of null if clarification not founded.</param>
        public IMiniGameSettings GetSettings(string bonusGameId)
        {
            IMiniGameSettings settings;
            // When the key is missing, TryGetValue leaves settings null, so callers get null
            // rather than an exception.
            _gamesSettings.TryGetValue(bonusGameId, out settings);
            return settings;
        }

        /// <summary>
        /// Trying get settings and return is it success
        /// </summary>
        public bool TryGetSettings<T>(string bonusGameId, out T value) where T : class, IMiniGameSettings
        {
            IMiniGameSettings settings;
            _gamesSettings.TryGetValue(bonusGameId, out settings);
            // The result is also false when the key exists but holds settings of a different type,
            // because the as cast yields null.
            value = settings as T;
            return value != null;
        }

        /// <summary>
        /// Getting custom settings
        /// </summary>
        /// <returns>Custom settings of null.</returns>
        public BonusGameProgress GetCustomSettings(string locationId)
        {
            // With no location key there is nothing to store progress under, so this returns null
            // and creates no entry.
            if (string.IsNullOrEmpty(locationId))
                return null;

            if (_customSettings == null)
            {
                _customSettings = new BonusGamesProgress();
            }

            BonusGameProgress res;

            // A location with no entry gets a new empty progress, which is stored at once, so
            // later calls return that same instance.
            if (!_customSettings.Progresses.TryGetValue(locationId, out res))
            {
                res = new BonusGameProgress();
                _customSettings.Progresses.Add(locationId, res);
            }

            return res;
        }


        /// <summary>
        /// Saving custom settings
        /// </summary>
        public void SaveCustomSettings(string locationId, BonusGameProgress progressData)
        {
            if (string.IsNullOrEmpty(locationId))
                return;

            if (_customSettings == null)
            {
                _customSettings = new BonusGamesProgress();
            }

            // Remove followed by Add replaces any existing entry; Add alone would throw on a key
            // that is already present.
            _customSettings.Progresses.Remove(locationId);
            _customSettings.Progresses.Add(locationId, progressData);
            
            // The whole progress container for every location is sent, not just the entry that
            // changed; the lambda selects which profile setting receives it.
            _platformUserService.SetSettings<BonusGamesProgress>(s => s.BonusGamesProgress, _customSettings);
        }

        public void ClaimPrize(string locationId, string ticketId, System.Collections.Generic.List<CountableItem> winPrizes, Action<bool> callback = null)
        {
            ClaimPrizeViewModel model = new ClaimPrizeViewModel()
            {
                TicketId = ticketId,
                Prize = winPrizes,
                LocationId = locationId,
            };
                
            // The callback gets true only when the service returns a non-null result whose Success
            // flag is set.
            _bonusGameService.ClaimPrize(model, (ClaimPrizeResult result) =>
            {
                callback?.Invoke(result != null && result.Success);
            });
        }

        /// <summary>
        /// Подписка на настройки конкретной игры
        /// </summary>
        public IObservable<KeyValuePair<string, IMiniGameSettings>> SubscribeToGameSettings(string bonusGameId)
        {
            // The snapshot is taken when this method is called, so the observable replays at most
            // the pair that already existed then; later additions come through
            // SubscribeToSettingsUpdated.
            return _gamesSettings.ToReactiveCollection().ToObservable().Where(pair => pair.Key == bonusGameId);
        }
        
        /// <summary>
        /// Подписка на обновление настроек
        /// </summary>
        /// <param name="bonusGameId">Идентификатор бонусной игры</param>
        public IObservable<DictionaryAddEvent<string, IMiniGameSettings>> SubscribeToSettingsUpdated(string bonusGameId)
        {
            // Each refresh clears the map and adds every game again, so this fires again for the
            // same id after each UpdateSettings.
            return _gamesSettings.ObserveAdd().Where(game => game.Key == bonusGameId);
        }

        private void UpdateSettings()
        {
            // Clearing first lets each config callback Add its fixed key without running into the
            // entry from a previous refresh.
            _gamesSettings.Clear();
            // Every request below is callback-based, so the map and the cached progress fill in
            // whatever order the responses arrive.
            _bonusGameService.Settings(s => _generalSettings.Value = s);
            _minigamesService.GetCatchTheLightConfig(s => AddSettings("catch_the_light", s));
            _minigamesService.GetPickAboxConfig(s => AddSettings("pick_a_box", s));
            _minigamesService.GetSpinWheelConfig(s => AddSettings("spin_wheel", s));
            _minigamesService.GetSlotMachineWheelConfig(s => AddSettings("slot_machine", s));
            _minigamesService.GetDantesSpinWheelConfig(s => AddSettings("dantes_spin_wheel", s));
            
            // The cached progress is replaced only when the profile, its Progress and its Custom
            // data are all present; otherwise any progress already held is kept.
            _platformUserService.GetProfile((userProfile) =>
            {
                if (userProfile != null && 
                    userProfile.Progress != null && userProfile.Progress.Custom != null)
                {
                    _customSettings = userProfile.Progress.Custom.BonusGamesProgress;
                }
            });
        }
        
        /// <summary>
        /// The constraint makes sure only mini-game settings objects go into the map; the Add
        /// raises the event that SubscribeToSettingsUpdated filters.
        /// </summary>
        private void AddSettings<T>(string key, T bonusGameSettings) where T : class, IMiniGameSettings
        {
            _gamesSettings.Add(key, bonusGameSettings);
        }
    }
}
