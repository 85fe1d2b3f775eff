/*
 * Shows an explanation step that finishes on a single click. The shown view accepts one click,
 * which hides it. Hiding runs the completion callback and then Dispose, which unhooks all view
 * handlers.
 */
using Mediator;
using System;
using UniRx;
using static TutorialModel;

public class GamePlayTutorial1Mediator : RuntimeMediator<GamePlayTutorial1View>, ITutorialStepMediator {
    protected Action OnStepComplete;
    public GamePlayTutorial1Mediator(GamePlayTutorial1View view) : base(view) {
    }
    public TutorialSteps StepType {
        get {
            return TutorialSteps.GamePlay1;
        }
    }
    public string StepReportingName {
        get {
            return "build_up_4_foundation_explanation";
        }
    }

    public void Dispose() {
        View.OnShow -= OnShow;
        View.OnHide -= OnHide;
        View.OnClick -= OnClick;
        OnStepComplete = null;
    }

    public void Show(Action OnStepComplete) {
        // Both hooks are added before View.Show, so the handlers are in place for any show or hide
        // event that call raises.
        View.OnShow += OnShow;
        View.OnHide += OnHide;
        this.OnStepComplete = OnStepComplete;
        View.Show();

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
        View.Hide();
    }

    public void Hide() {
        View.Hide();
    }
}
