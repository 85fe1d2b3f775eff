/*
 * Runs a step that has no click path. It ends only when the TutorialModel reports
 * twoDraggedToAceInFoundation, or when Hide is called from outside. Show subscribes to that
 * action, sends InteractableCards to the model, hooks only the view's hide event and shows the
 * view. Hiding runs the completion callback and Dispose, which unhooks the hide event and cancels
 * the subscription.
 */
using Mediator;
using System;
using System.Collections.Generic;
using UniRx;
using UnityEngine;
using static TutorialModel;

public class GamePlayTutorial5Mediator : RuntimeMediator<GamePlayTutorial5View>, ITutorialStepMediator {
    protected Action OnStepComplete;
    TutorialModel tutorialModel;
    /// <summary>
    /// This is the single int pair sent to NotifyInteractableCards in Show.
    /// </summary>
    public List<Tuple<int, int>> InteractableCards = new List<Tuple<int, int>>() { new Tuple<int, int>(6, 5) };
    public GamePlayTutorial5Mediator (GamePlayTutorial5View view) : base(view) {
    }

    public TutorialSteps StepType {
        get {
            return TutorialSteps.GamePlay5;
        }
    }

    public string StepReportingName {
        get {
            return "add_card_to_foundation_before_opponent";
        }
    }

    public override void BindModel<TModel>(TModel model) {
        BindModel();
        if (model is TutorialModel) {
            tutorialModel = model as TutorialModel;
        }
    }

    /// <summary>
    /// This is assigned only in Show, so Dispose needs Show to have run first.
    /// </summary>
    IDisposable appActionsStream;
    public void Dispose() {
        View.OnHide -= OnHide;

        OnStepComplete = null;
        appActionsStream.Dispose();
    }

    public void Show(Action OnStepComplete) {
        // First() means only the first matching action hides the step.
        appActionsStream = tutorialModel.AppActions.Where(action => action == AppAction.twoDraggedToAceInFoundation).First().Subscribe(action => {
            Debug.Log("TWO DRAGGED TO FOUNDATION");
            Hide();
        });
        tutorialModel.NotifyInteractableCards(InteractableCards);
        this.OnStepComplete = OnStepComplete;
        View.OnHide += OnHide;
        View.Show();
    }

    public void Hide() {
        View.Hide();
    }

    protected void OnHide() {
        OnStepComplete?.Invoke();

        Dispose();
    }
}
