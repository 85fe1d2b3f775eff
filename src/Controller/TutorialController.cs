/*
 * Runs the first-session tutorial. After the platform reports ready, each new current user at
 * level 1 or lower gets tutorial setup, unless a non-debug build has the feature flag turned off.
 * Setup fetches bonuses and remembers the welcome bonus, then restores saved progress once
 * locations and items are loaded. Step changes in TutorialModel decide which tutorial view the
 * mediator shows. Completing a step saves its name to the profile, reports it, may collect the
 * welcome bonus, and then advances the model. Finishing LobbyScreen2, or an app-start action,
 * creates a tutorial match room.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Platform.WebApi.DTO;
using Assets.Scripts.Models.Common;
using Assets.Scripts.WebApi;
using Assets.Scripts.WebApi.Models;
using Core;
using UniRx;
using UnityEngine;
using SKLoaderInstaller = Assets.Scripts.SKLoaderInstaller;

namespace Controller
{
    public class TutorialController : OneMediationController<Mediator.TutorialHolderMediator, View.TutorialHolderView>
    {
        private SkUserService _skUserService;
        private SkReportingService _skReportingService;
        private Assets.Platform.WebApi.BonusesService _bonusService;

        private Model.GameSessionModel gameSession;
        private Model.UsersModel usersModel;
        private TutorialModel tutorialModel;
        private Model.MultiplayerModel multiplayer;
        private Assets.Scripts.Models.Lobby.LobbyModel lobbyModel;
        private Assets.Scripts.Models.Common.ItemsModel itemsModel;

        /// <summary>
        /// Remembers the last user set up, so a repeated emission of the same user does not restart
        /// the tutorial.
        /// </summary>
        private string lastUserId;
        /// <summary>
        /// Stays null when no welcome bonus exists, which makes OnStepComplete skip collection.
        /// </summary>
        private string welcomeBonusId;
        private Assets.Platform.WebApi.FeaturesService _featuresService;
        private Assets.Platform.PlatformMain _platformMain;

        public TutorialController(Core.ICoreProvider coreProvider) : base(coreProvider)
        {
        }

        public override void OnBind()
        {
            base.OnBind();
            
            gameSession = Core.GetModel<Model.GameSessionModel>();
            usersModel = Core.GetModel<Model.UsersModel>();
            tutorialModel = Core.GetModel<TutorialModel>();
            multiplayer = Core.GetModel<Model.MultiplayerModel>();
            lobbyModel = Core.GetModel<Assets.Scripts.Models.Lobby.LobbyModel>();
            itemsModel = Core.GetModel<Assets.Scripts.Models.Common.ItemsModel>();
            
            Mediator.BindModel<Model.MultiplayerModel>(multiplayer);
            Mediator.BindModel<TutorialModel>(tutorialModel);
            Mediator.BindModel<Model.GameSessionModel>(gameSession);
            Mediator.BindModel<Assets.Scripts.Models.Common.ItemsModel>(itemsModel);

            // Resolved from static installer containers, so both installers must have run before
            // OnBind.
            _skUserService = Assets.Scripts.SKLoaderInstaller.DiContainer.Resolve<SkUserService>();
            _skReportingService = Assets.Scripts.SKLoaderInstaller.DiContainer.Resolve<SkReportingService>();
            _bonusService = Assets.Platform.PlatformInstaller.DiContainer.Resolve<Assets.Platform.WebApi.BonusesService>();
            _platformMain = Assets.Platform.PlatformInstaller.DiContainer.Resolve<Assets.Platform.PlatformMain>();
        }

        private void OnGetAllBonuses(List<UserBonus> bonuses, SkUserProfile user)
        {
            // Takes the first bonus whose client type is "welcome", or null when there is none.
            tutorialModel.WelcomeBonus = bonuses.Where(bonus => bonus.BonusTypeClientId == "welcome").FirstOrDefault();

            if (tutorialModel.WelcomeBonus != null)
            {
                welcomeBonusId = tutorialModel.WelcomeBonus.BonusId;
            }

            // Without a current location, restoring waits for the first locationsReady action;
            // First ends the subscription after that single emission.
            if (lobbyModel.CurrentLocation == null)
            {
                tutorialModel.AppActions.Where(action => action == TutorialModel.AppAction.locationsReady).First().Subscribe(_ =>
                {
                    SubscribeOnStepChange(user);
                });
            }
            else
            {
                SubscribeOnStepChange(user);
            }
        }
        
        public override void OnStart()
        {
            base.OnStart();

            _featuresService = Assets.Platform.PlatformInstaller.DiContainer.Resolve<Assets.Platform.WebApi.FeaturesService>();
            
            // Reacts only to the first true value of PlatformReady, so user tracking is wired
            // once.
            _platformMain.PlatformReady.Where(x => x).First().Subscribe(_ =>
            {
                // The debug flag is read once here and reused for every later user change.
                var isDebug = this.Core.Context.FindObjectOfType<Assets.Platform.PlatformMain>().IsDebugMode;
                
                usersModel.CurrentUser
                    .Where(user => user != null)
                    .Subscribe(user =>
                    {
                        // Skips a repeat of the last user and anyone above level 1; a level-2 user
                        // never enters the tutorial.
                        if (user.UserId == lastUserId || user.Progress.UserLevel.Level > 1)
                        {
                            return;
                        }

                        if (!isDebug)
                        {
                            // A missing features object leaves the tutorial on; only an explicit
                            // TutorialEnabled of false stops it.
                            FeaturesList features = _featuresService.GetFeature<FeaturesList>();

                            if (features != null && !features.TutorialEnabled)
                            {
                                return;
                            }
                        }

                        // Recorded before the bonus request returns, so a second emission for this
                        // user during the request is ignored.
                        lastUserId = user.UserId;
                        _bonusService.GetAll(bonuses =>
                        {
                            OnGetAllBonuses(bonuses, user);
                        });
                    });
            });

            // Every step other than None goes to ProcessStep, including steps set by progress
            // restore.
            var decorateCurrentStepToken = tutorialModel.CurrentStep.Where(step => step != TutorialModel.TutorialSteps.None).Subscribe(step =>
            {
                ProcessStep(step);
            });
            
            // Finishing LobbyScreen2 is what starts the scripted tutorial match.
            var inGameCompleteToken = tutorialModel.CompletedStep.Where(step => step == TutorialModel.TutorialSteps.LobbyScreen2).Subscribe(step =>
            {
                InitTutorialMatch();
            });
            
            var appStartToken = tutorialModel.AppActions.Where(action => action == TutorialModel.AppAction.InitTutorialGameOnAppStart).Subscribe(step =>
            {
                InitTutorialMatch(true);
            });
            
            // Each completed conditional step triggers a save of the full list of completed
            // conditional names.
            tutorialModel.CompletedConditonalTutorialStream.Where(step => step != TutorialModel.TutorialSteps.None).Subscribe(_ =>
            {
                OnConditionalStepComplete();
            });
            
            DisposeAtDestroy(decorateCurrentStepToken);
        }

        private void SubscribeOnStepChange(SkUserProfile user)
        {
            // Restoring runs only once, after the first non-empty item list arrives.
            itemsModel.AllItems.Where(items => items != null && items.Count != 0).First().Subscribe(_ =>
            {
                // Saved progress comes from the profile's custom settings, which OnStepComplete
                // and OnConditionalStepComplete write.
                string step = user.Progress.Custom.completedTutorialStep;
                List<string> conditionalSteps = user.Progress.Custom.completedConditionalSteps;
                    
                tutorialModel.RestoreTutorialProgerss(step, conditionalSteps);
            });
        }

        private void ProcessStep(TutorialModel.TutorialSteps step)
        {
            // GamePlay1 also shows the skip overlay wired to OnSkipTutorial; there is no return,
            // so GamePlay1 itself is still shown below.
            if (step == TutorialModel.TutorialSteps.GamePlay1)
            {
                this.Mediator.ShowTutorial(TutorialModel.TutorialSteps.SkipTutorial, OnSkipTutorial);
            }

            // EndGameTutorial removes the skip overlay and then falls through to show its own
            // view.
            if (step == TutorialModel.TutorialSteps.EndGameTutorial)
            {
                this.Mediator.DisposeTutorial(TutorialModel.TutorialSteps.SkipTutorial);
                this.Mediator.HideTutorial(TutorialModel.TutorialSteps.SkipTutorial);
            }

            // Outside the lobby, the welcome bonus tutorial waits for the first ResultScreenShown
            // action, and the return stops it from showing right away.
            if (step == TutorialModel.TutorialSteps.WelcomeBonusTutorial && gameSession.GameState.Value != Model.EGameState.Lobby)
            {
                tutorialModel.AppActions.Where(action => action == TutorialModel.AppAction.ResultScreenShown).First().Subscribe(_ => {
                    this.Mediator.ShowTutorial(step, OnStepComplete);
                });

                return;
            }

            this.Mediator.ShowTutorial(step, OnStepComplete);
        }

        private void OnSkipTutorial()
        {
            // Both the skip overlay and the current step's view are removed before the model
            // skips, so the view removed belongs to the step that was current when skip was
            // pressed.
            this.Mediator.DisposeTutorial(TutorialModel.TutorialSteps.SkipTutorial);
            this.Mediator.HideTutorial(TutorialModel.TutorialSteps.SkipTutorial);

            this.Mediator.DisposeTutorial(tutorialModel.CurrentStep.Value);
            this.Mediator.HideTutorial(tutorialModel.CurrentStep.Value);

            tutorialModel.SkipGamePlayTutorial();
        }

        /// <summary>
        /// Switches the lobby to the tutorial location and passes it to the multiplayer model
        /// before the room is created.
        /// </summary>
        private void InitTutorialMatch(bool isAppStart = false)
        {
            lobbyModel.SetTutorialLocation();
            multiplayer.SetLocationInfo(lobbyModel.CurrentLocation);
            this.Core.Context.MultiplayerContext.CreateTutorialRoom();

            if (isAppStart)
            {
                // On app start, the state is set straight to MatchingFinished after the room is
                // created.
                multiplayer.MultiplayerState = Model.EMultiplayerState.MatchingFinished;
            }
        }

        private void OnStepComplete()
        {
            SkCustomSettings customSettings = usersModel.CurrentUser.Value.Progress.Custom;
            // Saves the finished step's name as completedTutorialStep through SetSettings, keyed
            // by the selector expression.
            _skUserService.SetSettings<string>(x => customSettings.completedTutorialStep, tutorialModel.CurrentStepName.Value);
            
            // EndGameTutorial is saved but not sent to reporting.
            if (tutorialModel.CurrentStep.Value != TutorialModel.TutorialSteps.EndGameTutorial)
            {
                _skReportingService.TutorialStep_Completed(tutorialModel.CurrentStepReportingName.Value);
                Debug.Log("++++++++++++++++++++++++++++++++++++++++++++++++++++  "+tutorialModel.CurrentStepReportingName.Value);
            }

            // Collects only on the welcome bonus step and only if a welcome bonus id was found;
            // the profile is refreshed after collection.
            if (tutorialModel.CurrentStep.Value == TutorialModel.TutorialSteps.WelcomeBonusTutorial && !String.IsNullOrEmpty(welcomeBonusId))
            {
                _bonusService.Collect(welcomeBonusId, _ => {
                    this.Core.Context.UpdateUserProfile(null);
                });
            }

            // Runs last, so the name saved and reported above is the step just finished, not the
            // next one.
            tutorialModel.CompleteCurrentStep();
        }

        private void OnConditionalStepComplete()
        {
            SkCustomSettings customSettings = usersModel.CurrentUser.Value.Progress.Custom;
            // Writes the whole list of completed conditional step names, not just the newest one.
            _skUserService.SetSettings(x => customSettings.completedConditionalSteps, tutorialModel.CompletedConditionalStepNames);
        }

        public override void OnDestroy()
        {
            base.OnDestroy();
        }
    }
}
