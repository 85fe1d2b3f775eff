/*
 * Runs matches against a locally created ServerEmulator and copies the emulator's observables into
 * MultiplayerModel. It also registers the opponent bot as a user profile. Init caches the session,
 * users and lobby models, and both room methods read them, so it must run first.
 * FindRoomObservable wires the models each time the emulator reports a game, then emits the local
 * user. CreateTutorialRoom wires them at once, against a fixed bot.
 */
using System;
using Random = UnityEngine.Random;
using System.Linq;
using Assets.Platform.WebApi.DTO;
using Assets.Scripts.Models.Lobby;
using Assets.Scripts.WebApi.Models;
using Model;
using UniRx;
using UnityEngine;

namespace Core
{
    public class MultiplayerContext : MonoBehaviour, IMultiplayerContext, IContextComponent
    {
        #region Temp data for serverEmulatorBridge
        /// <summary>
        /// Replaced by each FindRoomObservable or CreateTutorialRoom call.
        /// </summary>
        private ServerEmulator serverEmulatorBridge;
        #endregion
        
        private ICoreProvider core;
        private GameSessionModel sessionModel;
        private UsersModel users;
        private LobbyModel lobbyModel;
        
        /// <summary>
        /// Returns an observable that emits the local user once for each game the emulator reports;
        /// the subject is never completed here.
        /// </summary>
        public System.IObservable<IMultiplayerUserProvider> FindRoomObservable()
        {
            ISubject<IMultiplayerUserProvider> onSuccessSubject = new Subject<IMultiplayerUserProvider>();

            // The emulator is built from the shop context, the signed-in user and the current
            // lobby location.
            var emulator = new ServerEmulator(core.Context.ShopContext, sessionModel.MyUser.Value, lobbyModel.CurrentLocation.Dto);
            serverEmulatorBridge = emulator;

            var serverEmulatorObservable = serverEmulatorBridge.FindGame(new StartMatch
            {
                LocationId = lobbyModel.CurrentLocation.Dto.Id
            });

            // Models are filled before OnNext below, so subscribers find MultiplayerModel already
            // wired.
            serverEmulatorObservable.Subscribe(sBridge =>
            {
                var multiplayerModel = core.GetModel<MultiplayerModel>();
                multiplayerModel.WinnerObserver = sBridge.WinnerObserver;
                multiplayerModel.GameFinishObserver = sBridge.GameFinishObserver;
                multiplayerModel.UserStartFinishTimerObserver = sBridge.UserStartFinishTimerObserver;
                multiplayerModel.UserStuckObserver = sBridge.UserStuckObserver;
                multiplayerModel.FinishTimeObserver = sBridge.FinishTimeObserver;
                // The completion observer is read from the emulator that ran this search rather
                // than from the bridge.
                multiplayerModel.MatchCompletedObserver = emulator.MatchCompletedObserver;
                multiplayerModel.CurrentMatchId = sBridge.CurrentMatchId;
                multiplayerModel.MyUser = sBridge.LocalUser;
                
                // пока таким образом создаем для бота профиль
                core.GetModel<UsersModel>().InsertOrUpdateUser(CreateAiProfile(emulator.Opponents.FirstOrDefault(u => u.Id == sBridge.LocalUser.OpponentId)));

                onSuccessSubject.OnNext(sBridge.LocalUser);
                core.GetModel<RuntimeLinksModel>().DebugBotInfo = sBridge.DebugBotInfo; // for cheat menu bots info
                core.Context.UpdateUserProfile();
            });

            // AsObservable hides the subject, so callers can subscribe but cannot push values.
            return Observable.AsObservable(onSuccessSubject);

        }
        
        /// <summary>
        /// Registers the bot's icon under its id and builds a profile with the bot's level; XP is
        /// random in 0–99, since the integer Random.Range excludes its upper bound.
        /// </summary>
        private SkUserProfile CreateAiProfile(BotCharacter ai)
        {
            users.SetUserIcon(ai.Id, ai.AvatarUrl);
            return new SkUserProfile
            {
                UserId = ai.Id,
                FirstName = ai.Name,
                Progress = new UserProgress<SkCustomSettings>()
                {
                    UserLevel = new UserLevelModel()
                    {
                        Xp = Random.Range(0, 100),
                        Level = ai.Level
                    }
                },
            };
        }

		/// <summary>
		/// Synchronous counterpart of FindRoomObservable for the tutorial; the bot's level is
		/// random in 1–4.
		/// </summary>
		public void CreateTutorialRoom()
		{
			serverEmulatorBridge = new ServerEmulator(core.Context.ShopContext, sessionModel.MyUser.Value, lobbyModel.CurrentLocation.Dto);
			var opponent = new BotCharacter
			{
				Name = "Opponent",
				ActiveAvatarItemId = "default",
				AvatarUrl = "https://game-dev.example/api/users/avatar/5524e8cff4c99d3850908965",
				Gender = "f",
				Id = "5524e8cff4c99d3850908965",
				Level = Random.Range(1, 5)
			};
			var bridge = serverEmulatorBridge.CreateTutorialGame(opponent);

			var multiplayerModel = core.GetModel<MultiplayerModel>();
			// Every winner id is replaced with the current user's id, so the tutorial always
			// reports the local player as the winner.
			multiplayerModel.WinnerObserver = bridge.WinnerObserver.Select(uId => users.CurrentUser.Value.UserId).ToReactiveProperty<string>();
            multiplayerModel.GameFinishObserver = bridge.GameFinishObserver;
			multiplayerModel.UserStartFinishTimerObserver = bridge.UserStartFinishTimerObserver;
			multiplayerModel.UserStuckObserver = bridge.UserStuckObserver;
			multiplayerModel.FinishTimeObserver = bridge.FinishTimeObserver;
			multiplayerModel.MatchCompletedObserver = serverEmulatorBridge.MatchCompletedObserver;
			multiplayerModel.CurrentMatchId = bridge.CurrentMatchId;
			multiplayerModel.MyUser = bridge.LocalUser;

			core.GetModel<UsersModel>().InsertOrUpdateUser(CreateTutorialAiProfile(opponent));
		}

		private SkUserProfile CreateTutorialAiProfile(BotCharacter tutorialBot)
		{
			// The icon is registered under the bot's user id, as CreateAiProfile does.
			users.SetUserIcon(tutorialBot.Id, tutorialBot.AvatarUrl);
			return new SkUserProfile
			{
				UserId = tutorialBot.Id,
				FirstName = tutorialBot.Name,
				Progress = new UserProgress<SkCustomSettings>()
				{
					UserLevel = new UserLevelModel()
					{
						Xp = Random.Range(0, 100),
						Level = tutorialBot.Level
					}
				},
			};
		}
        
        /// <summary>
        /// Caches the core and the three models that both room methods read.
        /// </summary>
        public void Init(ICoreProvider Core)
        {
            core = Core;
            sessionModel = core.GetModel<GameSessionModel>();
            users = core.GetModel<UsersModel>();
            lobbyModel = core.GetModel<LobbyModel>();
        }
    }
}
