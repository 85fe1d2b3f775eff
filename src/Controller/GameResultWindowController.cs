/*
 * Drives the post-match result window and routes its buttons to game-state changes. When
 * matchmaking finishes, it snapshots the player's level and XP and subscribes once for the match
 * result's level-up bonus. When the window is shown, it compares the current level with that
 * snapshot to choose between the level-up sequence and the plain game-over animation. The snapshot
 * fields are filled only after MyUser has a non-empty id and the multiplayer state reaches
 * MatchingFinished, so that has to happen before OnShow fires. The Play button sends players who
 * cannot pay the current location's entrance fee to the store.
 */
using Assets.Platform;
using Assets.Platform.WebApi.Core;
using Assets.Platform.WebApi.DTO;
using Assets.Scripts.Models.Common;
using Assets.Scripts.Models.Lobby;
using Assets.Scripts.Models.PetSelection;
using Assets.Scripts.WebApi;
using Assets.Scripts.WebApi.Models;
using Core;
using Model;
using Mediator;
using System;
using System.Collections.Generic;
using System.Linq;
using UniRx;
using View;
using UnityEngine;

namespace Controller
{
    public class GameResultWindowController : OneMediationController<GameResultWindowMediator, GameResultWindow, GameSessionModel>
    {
        /// <summary>
        /// Levels that send a levelup event to AppsFlyer; reaching level 5, for example, sends
        /// "af_levelup5" with af_newlevel = "5".
        /// </summary>
        private static readonly List<int> _appsFlayerNotifyLevels = new List<int> { 2, 5, 10 };

        private TutorialModel tutorialModel;
        private MultiplayerModel multiplayerModel;
        private UsersModel usersModel;
        private GameSessionModel sessionModel;
        private UserProfile<SkCustomSettings> currentUser;
        /// <summary>
        /// Level model captured at MatchingFinished, before the match awards XP; OnShow compares
        /// its Level against the current one to detect a level-up.
        /// </summary>
        private UserLevelModel beforeMatchUserLevelModel;
        private ItemsModel itemsModel;
        private LobbyModel _lobbyModel;
        private PlatformMain _platformMain;
        private long currUserXpBeforeStartMatch;
        
        /// <summary>
        /// Set from the match-completed result, and read in OnShow only when the level changed.
        /// </summary>
        private CountableItem[] levelUpBonus;

        public GameResultWindowController(Core.ICoreProvider coreProvider)
            : base(coreProvider)
        {
        }

        public override void OnBind()
        {
            base.OnBind();

            multiplayerModel = this.Core.GetModel<MultiplayerModel>();
            usersModel = this.Core.GetModel<UsersModel>();
            sessionModel = this.Core.GetModel<GameSessionModel>();
            itemsModel = this.Core.GetModel<ItemsModel>();
            tutorialModel = this.Core.GetModel<TutorialModel>();
            
            PetAvatarModel petAvatarModel = this.Core.GetModel<PetAvatarModel>();
            _lobbyModel = this.Core.GetModel<LobbyModel>();
            _platformMain = PlatformInstaller.DiContainer.Resolve<PlatformMain>();

            this.Mediator.BindModel(multiplayerModel, usersModel, petAvatarModel, tutorialModel, _lobbyModel);
        }

        public override void OnStart()
        {
            base.OnStart();

            this.Mediator.OnPlayClicked += () =>
            {
                var coins = usersModel.CurrentUser.Value.GetCoins();
                // The first EntranceFee entry is treated as the requirement, and no entry means no
                // check. Example: fee 500 and 300 coins opens the store and returns to Lobby,
                // while 600 coins goes on to FindRoom.
                var lobbyMinRequired = _lobbyModel.CurrentLocation.Dto.EntranceFee.FirstOrDefault();
                if (lobbyMinRequired != null && lobbyMinRequired.Amount > coins)
                {
                    _platformMain.ShowStore();
                    this.Model.SetGameState(EGameState.Lobby);
                }
                else
                {
                    this.Model.SetGameState(EGameState.FindRoom);
                }
            };
            this.Mediator.OnLobbyClicked += () =>
            {
                this.Model.SetGameState(EGameState.Lobby);
            };
            this.Mediator.OnUnlockedRingClimed += () =>
            {
                this.Model.NotifyUnlockedRingClimed();
            };

            // Each non-empty user id starts a subscription that pairs that user's profile with the
            // multiplayer state, so every new profile or state emission refreshes currentUser.
            sessionModel.MyUser.Where(s => !System.String.IsNullOrEmpty(s))
                .Subscribe(id =>
                {
                    usersModel.GetUserById(id)
                        .CombineLatest(multiplayerModel.MultiplayerStateObservable,
                        (u, s) => { return new Tuple<UserProfile<SkCustomSettings>, EMultiplayerState>(u, s); })
                        .Subscribe(t =>
                        {
                            currentUser = t.Item1;

                            if (t.Item2 == EMultiplayerState.MatchingFinished)
                            {
                                IDisposable observer = null;
                                // The handler disposes its own subscription after copying the
                                // bonus, so each MatchingFinished waits for a single match result.
                                observer = multiplayerModel.MatchCompletedObserver.Subscribe(winnerIdAndMatchresult =>
                                {
                                    levelUpBonus = winnerIdAndMatchresult.Item2.LevelUpBonus;
                                    if (observer != null) observer.Dispose();
                                });
                                // Taken from the profile as it stands when matching finishes,
                                // which is the baseline the post-match level is measured against.
                                beforeMatchUserLevelModel = t.Item1.Progress.UserLevel;
                                currUserXpBeforeStartMatch = t.Item1.Progress.UserLevel.Xp;
                                Debug.Log(("this.currUserXpBeforeStartMatch=" + currUserXpBeforeStartMatch).ToColorWhite());
                            }
                        });
                });

            this.Mediator.OnShow += () =>
            {
                // The player counts as the winner when the winner id equals the current user's id.
                var isWin = multiplayerModel.WinnerObserver.Value == currentUser.UserId;
                Debug.Log("start level up sequence:  this.currentUser.Progress.UserLevel: " + currentUser.Progress.UserLevel +
                          "   this.beforeMatchUserLevelModel: " + beforeMatchUserLevelModel +
                          "   this.currentUser.Progress.UserLevel.Level: " + currentUser.Progress.UserLevel.Level +
                          "    this.beforeMatchUserLevelModel.Level: " + beforeMatchUserLevelModel.Level);
                Mediator.SetUserModels(currentUser.Progress.UserLevel, beforeMatchUserLevelModel);
                int currUserLevel = currentUser.Progress.UserLevel.Level;
                // Any difference in level number, not an XP difference, selects the level-up path.
                if (currUserLevel != beforeMatchUserLevelModel.Level)
                {
                    sessionModel.LevelUpReadyNotify();

                    decimal coins = levelUpBonus.Where(item => item.ItemId == "coins").Sum(item => item.Amount);
                    string[] avatars = levelUpBonus.Where(item => itemsModel.IsAvatarItem(item.ItemId)).Select(item => item.ItemId).ToArray();

                    // The result screen opens first, and the level-up popup with the bonus items
                    // is shown from its completion callback.
                    Mediator.GoToResultScreen(isWin, () =>
                   {
                       Mediator.ShowLevelUp(currUserLevel, levelUpBonus);
                   });

                    //Notify Appsflyer about levelup event
                    if (_appsFlayerNotifyLevels.IndexOf(currUserLevel, 0) >= 0)
                    {
                        Debug.Log("Notify Appsflyer about levelup event");
                        Dictionary<string, string> eventValues = new Dictionary<string, string>();
                        eventValues.Add("af_newlevel", currUserLevel.ToString());
                        AppsFlyer.trackRichEvent("af_levelup" + currUserLevel.ToString(), eventValues);
                    }
                }
                else
                {
                    // With no level change, the game-over animation plays on the result screen,
                    // and the session learns there was no level-up only after that animation
                    // completes.
                    Mediator.GoToResultScreen(isWin, () =>
                    {

                        Mediator.AnimateGameOverOnResultScreen(() =>
                        {
                            sessionModel.NoLevelUpNotify();
                        });

                    });
                }
            };
        }


    }
}
