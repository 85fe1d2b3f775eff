/*
 * Builds the tutorial step mediators and routes show, hide and dispose requests to them by step
 * type. OnStart shows the holder view. It then creates one mediator per step view class, takes
 * each view from View.TutorialSteps, binds models to some of them and adds every mediator to
 * stepMediators. ShowTutorial, HideTutorial and DisposeTutorial search that list, which is created
 * in OnStart, so OnStart must run before any of them. A requested step with no mediator is logged,
 * and ShowTutorial then calls its completion callback at once so the caller's flow continues.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Models.Common;

namespace Mediator
{
    public class TutorialHolderMediator : RuntimeMediator<View.TutorialHolderView>
    {
        /// <summary>
        /// Filled once in OnStart, in creation order. Lookups take the first entry whose StepType
        /// matches, so if two mediators reported the same step, only the earlier one could be
        /// reached.
        /// </summary>
        private List<ITutorialStepMediator> stepMediators;
        private Model.MultiplayerModel multiplayer;
        private TutorialModel tutorialModel;
        private ItemsModel itemsModel;
        private Model.GameSessionModel sessionModel;
        
        public TutorialHolderMediator( View.TutorialHolderView view ) : base( view ) {}

        public override void OnStart()
        {
            View.Show();
            base.OnStart();
            stepMediators = new List<ITutorialStepMediator>();
            
            CreateMediator<LobbyTutorial1Mediator, LobbyTutorial1View>();
            CreateMediator<PetSelectionTutorial1Mediator, PetSelectionTutorial1View>();
            CreateMediator<PetSelectionTutorial2Mediator, PetSelectionTutorial2View>();
            CreateMediator<PetSelectionTutorial3Mediator, PetSelectionTutorial3View>();
            CreateMediator<LobbyTutorial2Mediator, LobbyTutorial2View>();
            CreateMediator<LobbyTutorial3Mediator, LobbyTutorial3View>();
            
            CreateMediator<GamePlayTutorial1Mediator, GamePlayTutorial1View>();
            CreateMediator<GamePlayTutorial2Mediator, GamePlayTutorial2View>();
            CreateMediator<GamePlayTutorial3Mediator, GamePlayTutorial3View>();
            CreateMediator<GamePlayTutorial4Mediator, GamePlayTutorial4View>();
            CreateMediator<GamePlayTutorial5Mediator, GamePlayTutorial5View>();
            
            CreateMediator<BoostersTutorial1Mediator, BoostersTutorial1View>();
            CreateMediator<BoostersTutorial2Mediator, BoostersTutorial2View>();
            CreateMediator<BoostersTutorial3Mediator, BoostersTutorial3View>();
            CreateMediator<BoostersTutorial4Mediator, BoostersTutorial4View>();
            CreateMediator<BoostersTutorial5Mediator, BoostersTutorial5View>();
            
            CreateMediator<GamePlayTutorial6Mediator, GamePlayTutorial6View>();
            CreateMediator<GamePlayTutorial7Mediator, GamePlayTutorial7View>();
            CreateMediator<GamePlayEndGameTutorialMediator, GamePlayEndGameTutorialView>();
            CreateMediator<GamePlayTutorialSkipMediator, GamePlayTutorialSkipView>();
            
            // conditionals
            CreateMediator<TutorialWelcomeBonusMediator, TutorialWelcomeBonusView>();
            CreateMediator<StuckTutorialMediator, StuckTutorialView>();
        }

        /// <summary>
        /// Called from OnStart for each step. The view is matched by exact runtime type, so a
        /// subclass of TView in TutorialSteps is not picked up, and if nothing matches, a null view
        /// goes to the factory. TMediator must implement ITutorialStepMediator, because the result
        /// of the as cast is stored and later read for StepType.
        /// </summary>
        private void CreateMediator<TMediator, TView>()
            where TMediator : RuntimeMediator<TView>
            where TView : View.ViewBase
        {
            var view = View.TutorialSteps.FirstOrDefault(step => step.GetType() == typeof(TView)) as TView;

            var mediator = MediatorFactory.InitMediatorForView<TMediator, TView>(view, null) as ITutorialStepMediator;

            // The binding is chosen by the mediator's view type. The GamePlay 2, 4 and 5 and
            // Boosters 4 and 5 steps get tutorialModel, while the Lobby 3, GamePlay 7 and end-game
            // steps get the multiplayer model. All binding happens before the mediator is added to
            // the list.
            if (mediator is RuntimeMediator<GamePlayTutorial2View>)
            {
                mediator.BindModel(tutorialModel);
            }

            if (mediator is RuntimeMediator<LobbyTutorial3View>)
            {
                mediator.BindModel(multiplayer);
            }

            if (mediator is RuntimeMediator<GamePlayTutorial4View>)
            {    
                mediator.BindModel(tutorialModel);
            }
            
            if (mediator is RuntimeMediator<GamePlayTutorial5View>)
            {    
                mediator.BindModel(tutorialModel);
            }

            if (mediator is RuntimeMediator<BoostersTutorial5View>)
            {
                mediator.BindModel(tutorialModel);
            }

            if (mediator is RuntimeMediator<GamePlayTutorial7View>)
            {
                mediator.BindModel(multiplayer);
            }
            
            if (mediator is RuntimeMediator<GamePlayEndGameTutorialView>)
            {
                mediator.BindModel(multiplayer);
            }
            
            if (mediator is RuntimeMediator<BoostersTutorial5View>)
            {
                mediator.BindModel(tutorialModel);
            }
            
            if (mediator is RuntimeMediator<BoostersTutorial4View>)
            {    
                mediator.BindModel(tutorialModel);
            }

            // The two conditional steps need several models, so they are cast to their concrete
            // types to reach BindModel overloads that take more than one argument.
            if (mediator is StuckTutorialMediator)
            {    
                (mediator as StuckTutorialMediator).BindModel(tutorialModel, multiplayer, sessionModel);
            }
            
            if (mediator is TutorialWelcomeBonusMediator)
            {
                (mediator as TutorialWelcomeBonusMediator).BindModel(tutorialModel, itemsModel);
            }
            
            stepMediators.Add(mediator);
        }

        /// <summary>
        /// The step's reporting name is passed to tutorialModel before the view is shown.
        /// OnComplete goes to the step mediator, which calls it when its view hides.
        /// </summary>
        public void ShowTutorial(TutorialModel.TutorialSteps tutorialStep, Action OnComplete)
        {
            var mediator = stepMediators.FirstOrDefault(step => step.StepType == tutorialStep);
            
            if (mediator != null)
            {
                tutorialModel.NotifyCurrentStepReportingName(mediator.StepReportingName);
                mediator.Show(OnComplete);
            }
            else
            {
                Utils.Log.E("No tutorial step mediator found for step type {0}", tutorialStep);
                OnComplete();
            }
        }

        public void HideTutorial(TutorialModel.TutorialSteps tutorialStep)
        {
            var mediator = stepMediators.FirstOrDefault(step => step.StepType == tutorialStep);
            
            if (mediator != null)
                mediator.Hide();
            else
                Utils.Log.E("can't hide tutorial step - mediator didn't found for type {0}", tutorialStep);
        }

        /// <summary>
        /// Only detaches the mediator's handlers. It stays in stepMediators, so the same step type
        /// can still be found and shown again.
        /// </summary>
        public void DisposeTutorial(TutorialModel.TutorialSteps tutorialStep)
        {
            var mediator = stepMediators.FirstOrDefault(step => step.StepType == tutorialStep);
            
            if (mediator != null)
                mediator.Dispose();
            else
                Utils.Log.E("can't dispose tutorial step - mediator didn't found for type {0}", tutorialStep);
        }
    }
}
