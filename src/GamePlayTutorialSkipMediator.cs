/*
 * Handles the skip-tutorial button step. A click after the view is shown reports the skip through
 * SkReportingService and hides the view. Hiding runs the completion callback and then Dispose. The
 * reporting service is resolved from SKLoaderInstaller.DiContainer in the constructor, so that
 * container must be ready before this mediator is created.
 */
using Assets.Scripts;
using Assets.Scripts.WebApi;
using Mediator;
using System;
using System.Collections.Generic;
using UniRx;
using static TutorialModel;

public class GamePlayTutorialSkipMediator : RuntimeMediator<GamePlayTutorialSkipView>, ITutorialStepMediator {
    protected Action OnStepComplete;
    private SkReportingService skReportingService;
    public List<Tuple<int, int>> InteractableCards = new List<Tuple<int, int>>();
    public GamePlayTutorialSkipMediator(GamePlayTutorialSkipView view) : base(view) {
        skReportingService = SKLoaderInstaller.DiContainer.Resolve<SkReportingService>();
    }

    public TutorialSteps StepType {
        get {
            return TutorialSteps.SkipTutorial;
        }
    }

    public string StepReportingName {
        get {
            return "skip_tutorial_button_pressed";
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
        OnStepComplete?.Invoke();

        Dispose();
    }

    protected void OnShow() {
        View.OnClick += OnClick;
    }

    void OnClick() {
        // The skip is reported before the handler is removed and the view hidden, so the report
        // comes ahead of the completion callback.
        skReportingService.Tutorial_Skiped();
        View.OnClick -= OnClick;
        View.Hide();
    }
}
