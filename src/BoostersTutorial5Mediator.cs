/*
 * Runs a booster step that can finish from a game action as well as a click. Show subscribes to
 * the bound TutorialModel's action stream and then shows the view. The first tableuSelectedForBomb
 * action hides the step's visuals, and three seconds later it hides the view. The hide event runs
 * the completion callback and then Dispose. A click after the view is shown also hides it.
 */
using Mediator;
using System;
using System.Collections.Generic;
using UniRx;
using static TutorialModel;

public class BoostersTutorial5Mediator : RuntimeMediator<BoostersTutorial5View>, ITutorialStepMediator {
    protected Action OnStepComplete;
    TutorialModel tutorialModel;
    public List<Tuple<int, int>> InteractableCards = new List<Tuple<int, int>>();
    public BoostersTutorial5Mediator(BoostersTutorial5View view) : base(view) {
    }

    public TutorialSteps StepType {
        get {
            return TutorialSteps.Boosters5;
        }
    }

    public string StepReportingName {
        get {
            return "bomb_booster_select_tableau";
        }
    }

    public void Dispose() {
        View.OnShow -= OnShow;
        View.OnHide -= OnHide;
        View.OnClick -= OnClick;

        OnStepComplete = null;
    }

    public void Show(Action OnStepComplete) {
        // First() ends the subscription after the first matching action, so a repeated selection
        // triggers nothing more.
        tutorialModel.AppActions.Where(action => action == AppAction.tableuSelectedForBomb).First().Subscribe(action => {
            View.HideVisuals();
            // Interval followed by First produces a single tick after three seconds, not a
            // repeating timer.
            Observable.Interval(TimeSpan.FromSeconds(3)).First().Subscribe(l =>
             Hide());
        });
        this.OnStepComplete = OnStepComplete;
        View.OnShow += OnShow;
        View.OnHide += OnHide;
        View.Show();
    }
    public override void BindModel<TModel>(TModel model) {
        base.BindModel(model);
        // Any model of another type is ignored, so Show needs a TutorialModel to have been bound.
        if (model is TutorialModel) {
            tutorialModel = model as TutorialModel;
        }
    }

    public void Hide() {
        View.Hide();
    }

    protected void OnHide() {
        OnStepComplete?.Invoke();

        Dispose();
    }

    protected void OnShow() {
        View.OnClick += OnClick;
    }

    void OnClick() {
        View.OnClick -= OnClick;
        View.Hide();
    }
}
