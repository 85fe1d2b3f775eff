/*
 * Shows the tableau explanation step, which finishes on a single click. The shown view accepts one
 * click, which hides it. Hiding runs the completion callback and then Dispose, which unhooks all
 * view handlers.
 */
using Mediator;
using System;
using UniRx;
using static TutorialModel;

public class GamePlayTutorial3Mediator : RuntimeMediator<GamePlayTutorial3View>, ITutorialStepMediator {
    protected Action OnStepComplete;
    public GamePlayTutorial3Mediator(GamePlayTutorial3View view) : base(view) {
    }
    public TutorialSteps StepType {
        get {
            return TutorialSteps.GamePlay3;
        }
    }

    public string StepReportingName {
        get {
            return "descending_tableau_piles_explanation";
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

    /// <summary>
    /// The handler removes itself first, so extra clicks while the view hides are ignored.
    /// </summary>
    void OnClick() {
        View.OnClick -= OnClick;
        View.Hide();
    }
}
