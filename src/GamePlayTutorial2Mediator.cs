/*
 * Runs a step that completes when the player drags the ace to a foundation. Show subscribes to the
 * TutorialModel's action stream, stores the callback, limits interaction to InteractableCards and
 * shows the view. The view hides on the first aceDraggedToFoundation action, or on a click once it
 * is shown. The hide event then runs the callback and Dispose, which also cancels the action
 * subscription.
 */
using Mediator;
using System;
using System.Collections.Generic;
using UniRx;
using UnityEngine;
using static TutorialModel;

public class GamePlayTutorial2Mediator : RuntimeMediator<GamePlayTutorial2View>, ITutorialStepMediator {
    protected Action OnStepComplete;
    TutorialModel tutorialModel;
    /// <summary>
    /// This is the single int pair sent to NotifyInteractableCards in Show.
    /// </summary>
    public List<Tuple<int, int>> InteractableCards = new List<Tuple<int, int>>() { new Tuple<int, int>(4, 4) };
    public GamePlayTutorial2Mediator(GamePlayTutorial2View view) : base(view) {
    }

    public TutorialSteps StepType {
        get {
            return TutorialSteps.GamePlay2;
        }
    }

    public string StepReportingName {
        get {
            return "move_ace_to_foundation";
        }
    }

    public override void BindModel<TModel>(TModel model) {
        base.BindModel(model);
        if (model is TutorialModel) {
            tutorialModel = model as TutorialModel;
        }
    }

    /// <summary>
    /// This is assigned only in Show, so Dispose needs Show to have run first.
    /// </summary>
    IDisposable appActionsStream;

    public void Dispose() {
        View.OnShow -= OnShow;
        View.OnHide -= OnHide;
        View.OnClick -= OnClick;

        OnStepComplete = null;
        appActionsStream.Dispose();
    }

    public void Show(Action OnStepComplete) {
        // First() limits this to one matching action, and later ones are ignored.
        appActionsStream = tutorialModel.AppActions.Where(action => action == AppAction.aceDraggedToFoundation).First().Subscribe(action => {
            Debug.Log("ACE DRAGGED TO FOUNDATION");
            Hide();
        });
        this.OnStepComplete = OnStepComplete;

        tutorialModel.NotifyInteractableCards(InteractableCards);
        View.OnShow += OnShow;
        View.OnHide += OnHide;
        View.Show();
    }

    public void Hide() {
        View.Hide();
    }

    protected void OnHide() {
        // This runs before Dispose, which nulls the callback and ends the subscription.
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
