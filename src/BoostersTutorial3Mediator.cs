/*
 * Drives one booster tutorial popup through its show, click and hide cycle, then reports back when
 * it closes. Show stores the completion callback and hooks the view's show and hide events. Once
 * the view is shown, one click hides it. The hide event runs the callback and then Dispose, which
 * unhooks every view handler.
 */
using Mediator;
using System;
using System.Collections.Generic;
using UniRx;
using static TutorialModel;

public class BoostersTutorial3Mediator : RuntimeMediator<BoostersTutorial3View>, ITutorialStepMediator {
    protected Action OnStepComplete;

    public List<Tuple<int, int>> InteractableCards = new List<Tuple<int, int>>();
    public BoostersTutorial3Mediator(BoostersTutorial3View view) : base(view) {
    }

    public TutorialSteps StepType {
        get {
            return TutorialSteps.Boosters3;
        }
    }

    public string StepReportingName {
        get {
            return "magnet_booster";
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
    /// The handler removes itself first, so a second click before the view finishes hiding does
    /// nothing.
    /// </summary>
    void OnClick() {
        View.OnClick -= OnClick;
        View.Hide();
    }
}
