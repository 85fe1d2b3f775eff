/*
 * Holds tutorial progress in UniRx reactive properties that other code observes: the current step,
 * the step just completed, actions reported by gameplay, the cards allowed in the current step, a
 * reporting name, and conditional tutorials finished outside the fixed sequence. The linear steps
 * follow a fixed order list, and CompleteCurrentStep records the current step and moves to the
 * next entry, ending at None. RestoreTutorialProgerss picks a resume point from saved names, which
 * are matched against lower-cased enum names.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UniRx;

public class TutorialModel : Model.ModelBase
{
	/// <summary>
	/// The fixed linear sequence; steps missing from it, such as GamePlay3 or the pet selection
	/// steps, are never reached by advancing.
	/// </summary>
	private List<TutorialSteps> tutorialStepOrder;

	/// <summary>
	/// Appended to without checking, so it can hold duplicates.
	/// </summary>
	private List<TutorialSteps>	completedConditionalTutorials = new List<TutorialSteps>();

	public Assets.Platform.WebApi.DTO.UserBonus WelcomeBonus { get; set; }

	public IReadOnlyReactiveProperty<AppAction> AppActions
	{
		get
		{
			return appActions;
		}
	}

	public IReadOnlyReactiveProperty<List<Tuple<int, int>>> CardsInCurrentStep
	{
		get
		{
			return cardsInCurrentStep;
		}
	}

	public IReadOnlyReactiveProperty<TutorialSteps> CompletedConditonalTutorialStream { 
		get
		{
			return this.completedConditionalTutorialStream;
		}
	}

	public IReadOnlyReactiveProperty<TutorialSteps> CompletedStep
	{
		get
		{
			return this.completedStep;
		}
	}

	public IReadOnlyReactiveProperty<TutorialSteps> CurrentStep
	{
		get
		{
			return this.currentStep;
		}
	}

	public IReadOnlyReactiveProperty<string> CurrentStepName
	{
		get
		{
			// Each get builds a new derived property tracking currentStep, with values such as
			// "gameplay1".
			return this.currentStep.Select<TutorialModel.TutorialSteps, string>((TutorialModel.TutorialSteps step) => step.ToString().ToLower()).ToReactiveProperty<string>();
		}
	}

	public List<string> CompletedConditionalStepNames
	{
		get
		{
			// Lower-cased so StringToStep accepts the names, which lets the list round-trip
			// through RestoreTutorialProgerss.
			List<string> result = (from step in this.completedConditionalTutorials
			select step.ToString().ToLower()).ToList<string>();
			return result;
		}
	}

	public IReadOnlyReactiveProperty<string> CurrentStepReportingName
	{
		get
		{
			return this.currentStepReportingName;
		}
	}

	public TutorialModel()
	{
		this.tutorialStepOrder = new List<TutorialSteps>{
			TutorialSteps.LobbyScreen2,
			TutorialSteps.MatchingComplete,
			TutorialSteps.GamePlay1,
			TutorialSteps.GamePlay2,
			TutorialSteps.GamePlay4,
			TutorialSteps.GamePlay5,
			TutorialSteps.Boosters1,
			TutorialSteps.Boosters2,
			TutorialSteps.Boosters3,
			TutorialSteps.Boosters4,
			TutorialSteps.Boosters5,
			TutorialSteps.GamePlay6,
			TutorialSteps.GamePlay7,
			TutorialSteps.EndGameTutorial,
			TutorialSteps.WelcomeBonusTutorial
		};
	}

	public bool IsNeedToSaveProgress(TutorialSteps step)
	{
		return step == TutorialSteps.LobbyScreen2 || step == TutorialSteps.MatchingComplete;
	}

	public TutorialSteps StringToStep(string stepName)
	{
		// A null name throws here. Unknown names get FirstOrDefault's default, None (value 0):
		// "GAMEPLAY2" gives GamePlay2, "xyz" gives None.
		stepName = stepName.ToLower();
		IEnumerable<TutorialSteps> source = Enum.GetValues(typeof(TutorialSteps)).Cast<TutorialSteps>();
		TutorialSteps result = (from step in source
		where step.ToString().ToLower() == stepName
		select step).FirstOrDefault<TutorialSteps>();
		return result;
	}

	private void GoToNextStep(TutorialSteps completedStep)
	{
		// When a step matches, currentStep becomes the following entry, or None after the last
		// one. Completing Boosters5 gives GamePlay6, and WelcomeBonusTutorial gives None. A step
		// not in the list, including None, also ends at None.
		for (int i = 0; i < this.tutorialStepOrder.Count; i++)
		{
			TutorialSteps tutorialSteps = this.tutorialStepOrder[i];
			TutorialSteps tutorialSteps2 = TutorialSteps.None;
			if (i + 1 < this.tutorialStepOrder.Count)
			{
				tutorialSteps2 = this.tutorialStepOrder[i + 1];
			}
			if (tutorialSteps == completedStep)
			{
				this.currentStep.Value = tutorialSteps2;
				return;
			}
		}
		this.currentStep.Value = TutorialSteps.None;
	}

	private void InitConditionalSteps(List<string> completedConditionalStepName)
	{
		if (completedConditionalStepName == null || completedConditionalStepName.Count == 0)
		{
			this.completedConditionalTutorials = new List<TutorialSteps>();
		}
		else
		{
            // Unrecognised names become None entries, which IsContidionalStepCompleted never
            // counts as completed.
            this.completedConditionalTutorials = (from stepName in completedConditionalStepName
            select this.StringToStep(stepName)).ToList<TutorialSteps>();
		}
	}

	public bool IsContidionalStepCompleted(TutorialSteps step)
	{
		bool result;
		if (this.completedConditionalTutorials != null)
		{
			// FirstOrDefault yields None both when there is no match and when step is None, so
			// asking about None always returns false.
			TutorialSteps tutorialSteps = this.completedConditionalTutorials.FirstOrDefault((TutorialSteps s) => s == step);
			result = (tutorialSteps != TutorialSteps.None);
		}
		else
		{
			result = false;
		}
		return result;
	}

	public void RestoreTutorialProgerss(string completedStepName, List<string> completedConditionalSteps)
	{
		this.InitConditionalSteps(completedConditionalSteps);
		if (string.IsNullOrEmpty(completedStepName))
		{
			// With no saved step, the tutorial starts at the first step of the order.
			this.currentStep.Value = TutorialSteps.LobbyScreen2;
		}
		else
		{
			TutorialSteps tutorialSteps;
			if (string.IsNullOrEmpty(completedStepName))
			{
				tutorialSteps = TutorialSteps.None;
			}
			else
			{
				tutorialSteps = this.StringToStep(completedStepName);
			}
			// An unrecognised saved name leaves currentStep unchanged.
			if (tutorialSteps == TutorialSteps.None)
			{
				return;
			}
			// IndexOf returns -1 for recognised steps outside the order (e.g. GamePlay3), and -1
			// is less than 1, so they restart at LobbyScreen2 just as LobbyScreen2 (index 0) does.
			if (this.tutorialStepOrder.IndexOf(tutorialSteps) < this.tutorialStepOrder.IndexOf(TutorialSteps.MatchingComplete))
			{
				this.currentStep.Value = TutorialSteps.LobbyScreen2;
			}
			else if (this.tutorialStepOrder.IndexOf(tutorialSteps) < this.tutorialStepOrder.IndexOf(TutorialSteps.EndGameTutorial))
			{
				// Any saved step from MatchingComplete through GamePlay7 resumes at GamePlay1, and
				// a forced notification tells observers to start the tutorial game even if that
				// action was already the current value.
				this.appActions.SetValueAndForceNotify(AppAction.InitTutorialGameOnAppStart);
				this.currentStep.Value = TutorialSteps.GamePlay1;
			}
			else if (tutorialSteps == TutorialSteps.EndGameTutorial)
			{
				// A saved WelcomeBonusTutorial matches no branch and leaves currentStep unchanged.
				this.currentStep.Value = TutorialSteps.WelcomeBonusTutorial;
			}
		}
	}

	public void CompleteCurrentStep()
	{
		// completedStep changes before advancing, so its observers run before currentStep changes.
		this.completedStep.Value = this.currentStep.Value;
		this.GoToNextStep(this.currentStep.Value);
	}

	public void SkipGamePlayTutorial()
	{
		this.completedStep.Value = this.currentStep.Value;
		// The current step is recorded as completed, but advancing as if GamePlay7 were done jumps
		// straight to EndGameTutorial.
		this.GoToNextStep(TutorialSteps.GamePlay7);
	}

	public void NotifyLocationsAreReady()
	{
		// Setting the same action twice in a row does not notify again, unlike the
		// SetValueAndForceNotify call in RestoreTutorialProgerss.
		this.appActions.Value = AppAction.locationsReady;
	}

	public void NotifyAceDraggedToFoundation()
	{
		this.appActions.Value = AppAction.aceDraggedToFoundation;
	}

	public void NotifyInteractableCards(List<Tuple<int, int>> cards)
	{
		// Lists compare by reference, so assigning the same list instance again does not notify
		// subscribers.
		this.cardsInCurrentStep.Value = cards;
	}

	public void NotifyTenDraggedToJack()
	{
		this.appActions.Value = AppAction.tenDraggedToJack;
	}

	public void NotifyTwoDraggedToAceInFoundation()
	{
		this.appActions.Value = AppAction.twoDraggedToAceInFoundation;
	}

	public void NotifyTableuSelectedForBomb()
	{
		this.appActions.Value = AppAction.tableuSelectedForBomb;
	}

	public void NotifyCurrentStepReportingName(string name)
	{
		this.currentStepReportingName.Value = name;
	}

	public void NotifyOnResultScreenShown()
	{
		this.appActions.Value = AppAction.ResultScreenShown;
	}

	public void NotifyConditionalTutorialCompleted(TutorialSteps completedStep)
	{
		// The step is appended before it is published, so observers that call
		// IsContidionalStepCompleted already see it. Publishing the same step twice in a row does
		// not notify again.
		this.completedConditionalTutorials.Add(completedStep);
		this.completedConditionalTutorialStream.Value = completedStep;
	}

	private ReactiveProperty<AppAction> appActions = new ReactiveProperty<AppAction>(AppAction.None);

	/// <summary>
	/// Holds null until NotifyInteractableCards is first called.
	/// </summary>
	private ReactiveProperty<List<Tuple<int, int>>> cardsInCurrentStep = new ReactiveProperty<List<Tuple<int, int>>>();

	private ReactiveProperty<TutorialSteps> completedConditionalTutorialStream = new ReactiveProperty<TutorialSteps>(TutorialSteps.None);

	private ReactiveProperty<TutorialSteps> completedStep = new ReactiveProperty<TutorialSteps>(TutorialSteps.None);

	private ReactiveProperty<TutorialSteps> currentStep = new ReactiveProperty<TutorialSteps>(TutorialSteps.None);

	private ReactiveProperty<string> currentStepReportingName = new ReactiveProperty<string>(string.Empty);

	public enum AppAction
	{
		None,
		locationsReady,
		aceDraggedToFoundation,
		InitTutorialGameOnAppStart,
		tenDraggedToJack,
		twoDraggedToAceInFoundation,
		tableuSelectedForBomb,
		ResultScreenShown
	}

	public enum TutorialSteps
	{
		None,
		PetSelection,
		PetSelectionScreen1,
		PetSelectionScreen2,
		PetSelectionScreen3,
		LobbyScreen2,
		MatchingComplete,
		GamePlay1,
		GamePlay2,
		GamePlay3,
		GamePlay4,
		GamePlay5,
		Boosters1,
		Boosters2,
		Boosters3,
		Boosters4,
		Boosters5,
		GamePlay6,
		GamePlay7,
		EndGameTutorial,
		SkipTutorial,
		WelcomeBonusTutorial,
		StuckConditionalTutorial
	}
}
