/*
 * Runs the lobby step that leads to pet selection, which finishes on a single click. Show stores
 * the callback and hooks the view's show and hide events. The shown view accepts one click, which
 * hides it. Hiding runs the callback and then Dispose.
 */
using Mediator;
using System;
using UniRx;
using static TutorialModel;

public class LobbyTutorial1Mediator : RuntimeMediator<LobbyTutorial1View>, ITutorialStepMediator {
    protected Action OnStepComplete;
    public LobbyTutorial1Mediator(LobbyTutorial1View view) : base(view) {
    }
    public TutorialSteps StepType {
        get {
            return TutorialSteps.PetSelection;
        }
    }
    public string StepReportingName {
        get {
            return "go_to_pet_selection";
        }
    }
    protected void OnHide() {
        // This is called before Dispose, which sets the callback to null.
        OnStepComplete?.Invoke();

        Dispose();
    }

    public void Dispose() {
        View.OnShow -= OnShow;
        View.OnHide -= OnHide;
        View.OnClick -= OnClick;

        OnStepComplete = null;
    }

    protected void OnShow() {
        View.OnClick += OnClick;
    }

    void WaitForAceDraggedToFoundation() {
    }

    /// <summary>
    /// The handler removes itself first, so only one click is handled.
    /// </summary>
    void OnClick() {
        View.OnClick -= OnClick;
        View.Hide();
    }

    public void Show(Action onStepComplete) {
        OnStepComplete = onStepComplete;
        View.OnShow += OnShow;
        View.OnHide += OnHide;
        View.Show();
    }

    public void Hide() {
        View.Hide();
    }
}
