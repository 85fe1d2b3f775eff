/*
 * Decides after a match whether to show the rate-us popup and stores the outcome in the user's
 * custom settings. RateUsControlInitialize adds two GameSessionModel subscriptions that share
 * local counters: GameState changes record the location's reward progress, and a false LevelUp
 * emission runs the check. The popup needs an enabled RateUsFeature, a current user who is the
 * recorded winner, post-match reward progress of at least 1, and an expired cooldown. It also
 * needs either no rating yet or a rating given on another app version.
 */
using UnityEngine;
using UniRx;
using System;
using Assets.Platform.WebApi;
using Assets.Platform.WebApi.DTO;
using Assets.Scripts.Mediator.Windows;
using Assets.Scripts.WebApi.Models;
using Controller;
using Model;
using Assets.Scripts.Models.Lobby;
using UnityEngine.Networking;

namespace Assets.Scripts.Controllers.Windows
{
    public class RateUsController
    {
        private RateUsMediator _mediator;
        private UsersModel _usersModel;
        private GameSessionModel _gameSession;
        private FeaturesService _featuresService;
        private SkUserService _userService;
        private MultiplayerModel _multiplayerModel;
        private LobbyModel _lobbyModel;

        public RateUsController(
            RateUsMediator mediator, 
            UsersModel usersModel, 
            GameSessionModel gameSession,
            FeaturesService featuresService,
            SkUserService userService,
            MultiplayerModel multiplayerModel,
            LobbyModel lobbyModel)
        {
            _mediator = mediator;
            _usersModel = usersModel;
            _gameSession = gameSession;
            _featuresService = featuresService;
            _userService = userService;
            _multiplayerModel = multiplayerModel;
            _lobbyModel = lobbyModel;
        }

        public void RateUsControlInitialize()
        {
            // Captured by both closures, so each call to this method adds its own pair of
            // subscriptions and counters; the check reads only the value stored at the latest
            // GameResult, which stays 0 until one is seen.
            var rewardProgresBeforeMatch = 0;
            var rewardProgresAfterMatch = 0;

            _gameSession.GameState.Subscribe(state =>
            {
                if (state == EGameState.GamePlay)
                {
                    rewardProgresBeforeMatch = _lobbyModel.CurrentLocation.CurrentRewardProgress;
                    Debug.Log($"[RateUsController] rewardProgresBeforeMatch={rewardProgresBeforeMatch}");
                }
                if (state == EGameState.GameResult)
                {
                    rewardProgresAfterMatch = _lobbyModel.CurrentLocation.CurrentRewardProgress;
                    Debug.Log($"[RateUsController] rewardProgresAfterMatch={rewardProgresAfterMatch}");
                }
            });
            
            // Only false values pass the filter, so isLevelup is always false inside this handler.
            _gameSession.LevelUp.Where(r=> !r).Subscribe(isLevelup =>
            {
                var feature = _featuresService.GetFeature<RateUsFeature>();
                
                // Feature isn't available or enabled return
                if (feature == null || !feature.Enabled)
                    return;
                    
                var user = _usersModel.CurrentUser.Value;
                
                // User is null or game result isn't provided yet
                if (user == null || _multiplayerModel.WinnerObserver == null)
                    return;
                    
                var isWinner = _multiplayerModel.WinnerObserver.Value == user.UserId;
                
                // User loose return
                if (!isWinner)
                    return;
                
                // User didn't win 1 level
                if (rewardProgresAfterMatch < 1)
                    return;

                // user custom settings
                var userSettings = user.Progress.Custom;

                // Date when popup was lastly shown
                var lastTimeWhenRateUs = userSettings.LastTimeWhenRateUS;
                
                // Time since last rate us was shown
                var timeLasteRateUs = (DateTime.UtcNow - lastTimeWhenRateUs).TotalHours;

                // Case rate us was never shown maybe it is new user
                if (timeLasteRateUs >= 10000000)
                {
                    // An elapsed time of 10,000,000 hours or more means a stored timestamp over
                    // 1,100 years old, such as DateTime's default. It is reset to now and elapsed
                    // becomes 0, so this win only starts the cooldown unless Cooldown is 0 or
                    // less.
                    _userService.SetSettings(x => x.LastTimeWhenRateUS, DateTime.UtcNow);
                    timeLasteRateUs = 0;
                }

                // Cooldown is in hours. Example: Cooldown 72 and last shown 80 hours ago makes
                // cooldownIsUp true; a user who rated on 1.2 then sees it again on 1.3, but not on
                // 1.2.
                var cooldownIsUp = timeLasteRateUs >= feature.Cooldown;
                var userRatedUs = userSettings.UserRatedUs;
                var appVersion = userSettings.AppVersionWhenLastRateUS;

                //Ok Cooldown finished & user did not rate us
                //   or Cooldown finished & user rated us but we did update APP;
                if ((cooldownIsUp && !userRatedUs) ||
                    (cooldownIsUp && appVersion != Application.version))
                {
                    // The first callback marks the user as rated on the current
                    // Application.version, the second stamps the shown time and so restarts the
                    // cooldown; both write through SetSettings and to the in-memory progress.
                    _mediator.ShowView(() => 
                    {
                        _userService.SetSettings(x => x.UserRatedUs, true);
                        _userService.SetSettings(x => x.AppVersionWhenLastRateUS, Application.version);
                        user.Progress.Custom.UserRatedUs = true;
                        user.Progress.Custom.AppVersionWhenLastRateUS = Application.version;
                    }, 
                    () =>
                    {
                        user.Progress.Custom.LastTimeWhenRateUS = DateTime.UtcNow;
                        _userService.SetSettings(x => x.LastTimeWhenRateUS, DateTime.UtcNow);
                    });
                }
            });
        }
    }
}
