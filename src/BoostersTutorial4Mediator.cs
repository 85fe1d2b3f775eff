/*
 * Runs a booster tutorial step that also limits which cards can be used. Show passes
 * InteractableCards to the bound TutorialModel before showing the view, so BindModel must already
 * have received a TutorialModel. After the view reports it is shown, one click hides it. The hide
 * event then runs the completion callback and Dispose, which removes all three view handlers.
 */
using Mediator;
using System;
using System.Collections.Generic;
using UniRx;
using UnityEngine;
using static TutorialModel;

public class BoostersTutorial4Mediator : RuntimeMediator<BoostersTutorial4View>, ITutorialStepMediator {
    protected Action OnStepComplete;
    TutorialModel tutorialModel;
    /// <summary>
    /// This holds the single int pair that Show sends to NotifyInteractableCards. The first three
    /// booster steps keep this list empty.
    /// </summary>
    public List<Tuple<int, int>> InteractableCards = new List<Tuple<int, int>>() { new Tuple<int, int>(6, 5) };
    public BoostersTutorial4Mediator(BoostersTutorial4View view) : base(view) {
    }

    public TutorialSteps StepType {
        get {
            return TutorialSteps.Boosters4;
        }
    }

    public string StepReportingName {
        get {
            return "bomb_booster_activate";
        }
    }

    public void Dispose() {
        View.OnShow -= OnShow;
        View.OnHide -= OnHide;
        View.OnClick -= OnClick;

        OnStepComplete = null;
    }

    public override void BindModel<TModel>(TModel model) {
        BindModel();
        // Any model of another type is ignored, and tutorialModel stays unset.
        if (model is TutorialModel) {
            tutorialModel = model as TutorialModel;
        }
    }

    public void Show(Action OnStepComplete) {
        tutorialModel.NotifyInteractableCards(InteractableCards);
        this.OnStepComplete = OnStepComplete;
        View.OnShow += OnShow;
        View.OnHide += OnHide;
        View.Show();
    }

    public void Hide() {
        View.Hide();
    }

    protected void OnHide() {
        // This runs before Dispose because Dispose clears the callback.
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
