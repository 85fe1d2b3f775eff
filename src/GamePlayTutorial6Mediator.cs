/*
 * Shows the progress bar and score explanation, which finishes on a single click. The shown view
 * accepts one click, which hides it. Hiding runs the completion callback and then Dispose, which
 * unhooks all view handlers.
 */
using Mediator;
using System;
using System.Collections.Generic;
using UniRx;
using static TutorialModel;

public class GamePlayTutorial6Mediator : RuntimeMediator<GamePlayTutorial6View>, ITutorialStepMediator {
    protected Action OnStepComplete;
    public List<Tuple<int, int>> InteractableCards = new List<Tuple<int, int>>();
    public GamePlayTutorial6Mediator(GamePlayTutorial6View view) : base(view) {
    }
    public TutorialSteps StepType {
        get {
            return TutorialSteps.GamePlay6;
        }
    }
    public string StepReportingName => "progress_bar_and_score_explanation";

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
    /// The handler removes itself first, so only one click is handled.
    /// </summary>
    void OnClick() {
        View.OnClick -= OnClick;
        View.Hide();
    }
}
