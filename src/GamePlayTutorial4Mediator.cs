/*
 * Runs a step that completes when the player drags the ten onto the jack. Show subscribes to the
 * TutorialModel's action stream and hooks the view events. It then passes InteractableCards to the
 * model just before showing the view. The first tenDraggedToJack action, or a click after the view
 * is shown, hides the view. The hide event runs the callback and Dispose, which also cancels the
 * action subscription.
 */
using Mediator;
using System;
using System.Collections.Generic;
using UniRx;
using UnityEngine;
using static TutorialModel;

public class GamePlayTutorial4Mediator : RuntimeMediator<GamePlayTutorial4View>, ITutorialStepMediator {
    protected Action OnStepComplete;
    TutorialModel tutorialModel;
    /// <summary>
    /// This is the single int pair sent to NotifyInteractableCards in Show.
    /// </summary>
    public List<Tuple<int, int>> InteractableCards = new List<Tuple<int, int>>() { new Tuple<int, int>(6, 6) };
    public GamePlayTutorial4Mediator(GamePlayTutorial4View view) : base(view) {
    }

    public TutorialSteps StepType {
        get {
            return TutorialSteps.GamePlay4;
        }
    }

    public string StepReportingName {
        get {
            return "drag_10_to_Jack";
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
        // First() limits this to one matching action, and later drags are ignored.
        appActionsStream = tutorialModel.AppActions.Where(action => action == AppAction.tenDraggedToJack).First().Subscribe(action => {
            Debug.Log("TEN DRAGGED TO JACK");
            Hide();
        });
        this.OnStepComplete = OnStepComplete;
        View.OnShow += OnShow;
        View.OnHide += OnHide;

        tutorialModel.NotifyInteractableCards(InteractableCards);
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
