/*
 * Runs the lobby step for choosing a location. When the view reports it is shown, it becomes
 * interactable and starts listening for one click, which hides it. Hiding runs the completion
 * callback and then Dispose, which clears the callback and unhooks the view handlers.
 */
using Mediator;
using System;
using UniRx;
using static TutorialModel;

public class LobbyTutorial2Mediator : RuntimeMediator<LobbyTutorial2View>, ITutorialStepMediator {
    protected Action OnStepComplete;
    public LobbyTutorial2Mediator(LobbyTutorial2View view) : base(view) {
    }
    public TutorialSteps StepType {
        get {
            return TutorialSteps.LobbyScreen2;
        }
    }
    public string StepReportingName {
        get {
            return "select_location_to_play";
        }
    }
    protected void OnHide() {
        // This runs before Dispose because Dispose sets the callback to null.
        OnStepComplete?.Invoke();

        Dispose();
    }

    public void Dispose() {
        OnStepComplete = null;
        View.OnShow -= OnShow;
        View.OnHide -= OnHide;
        View.OnClick -= OnClick;
    }

    protected void OnShow() {
        // Interaction is switched on here, together with the click hook, only after the view
        // reports it is shown.
        View.SetInteractible(true);
        View.OnClick += OnClick;
    }

    void OnClick() {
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
