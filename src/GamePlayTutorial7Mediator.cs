/*
 * Runs the stock-pile step. After the view is shown, the first click makes a fixed move through
 * the local user of MultiplayerModel and then hides the view. Hiding runs the completion callback
 * and Dispose, which unhooks all view handlers.
 */
using Mediator;
using Model;
using System;
using System.Collections.Generic;
using UniRx;
using static TutorialModel;

public class GamePlayTutorial7Mediator : RuntimeMediator<GamePlayTutorial7View>, ITutorialStepMediator {
    protected Action OnStepComplete;
    private MultiplayerModel multiplayer;
    public List<Tuple<int, int>> InteractableCards = new List<Tuple<int, int>>();
    public GamePlayTutorial7Mediator(GamePlayTutorial7View view) : base(view) {
    }

    public TutorialSteps StepType {
        get {
            return TutorialSteps.GamePlay7;
        }
    }

    public string StepReportingName {
        get {
            return "tap_on_stock_pile";
        }
    }

    public void Dispose() {
        View.OnShow -= OnShow;
        View.OnHide -= OnHide;
        View.OnClick -= OnClick;

        OnStepComplete = null;
    }

    public void Show(Action OnStepComplete) {
        this.OnStepComplete = OnStepComplete;
        View.OnShow += OnShow;
        View.OnHide += OnHide;
        View.Show();
    }

    public void Hide() {
        View.Hide();
    }

    protected void OnHide() {
        // This runs before Dispose because Dispose sets the callback to null.
        OnStepComplete?.Invoke();

        Dispose();
    }

    protected void OnShow() {
        View.OnClick += OnClick;
    }

    void OnClick() {
        View.OnClick -= OnClick;
        // The move is made before hiding, so it happens before the completion callback runs.
        multiplayer.MyUser.MakeMove(8, 1, 7, false);
        View.Hide();
    }
}
