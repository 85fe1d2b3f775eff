/*
 * Runs the press-play step and moves the multiplayer state along with it. Showing the view sets
 * MultiplayerModel's state to Prepare and enables clicks. The first click sets the state to
 * MatchingFinished and then hides the view. Hiding runs the completion callback and then Dispose.
 */
using Mediator;
using Model;
using System;
using UniRx;
using static TutorialModel;

public class LobbyTutorial3Mediator : RuntimeMediator<LobbyTutorial3View>, ITutorialStepMediator {
    protected Action OnStepComplete;
    MultiplayerModel multiplayer;
    public LobbyTutorial3Mediator(LobbyTutorial3View view) : base(view) {
    }

    public TutorialSteps StepType {
        get {
            return TutorialSteps.MatchingComplete;
        }
    }

    public string StepReportingName {
        get {
            return "press_play_button";
        }
    }

    public void Dispose() {
        View.OnShow -= OnShow;
        View.OnHide -= OnHide;
        View.OnClick -= OnClick;

        OnStepComplete = null;
    }

    protected void OnHide() {
        // This runs before Dispose because Dispose sets the callback to null.
        OnStepComplete?.Invoke();

        Dispose();
    }

    protected void OnShow() {
        multiplayer.MultiplayerState = EMultiplayerState.Prepare;
        View.SetInteractible(true);
        View.OnClick += OnClick;
    }

    void OnClick() {
        // The state changes before View.Hide, so anything the hide path triggers, including the
        // completion callback, sees MatchingFinished.
        multiplayer.MultiplayerState = EMultiplayerState.MatchingFinished;
        View.OnClick -= OnClick;
        View.Hide();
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
}
