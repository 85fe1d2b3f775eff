/*
 * Runs the first pet-selection tutorial step. Show stores the completion callback, subscribes to
 * the view's show and hide events and shows the view. Clicks are handled only after the view
 * raises OnShow. A click unsubscribes itself and hides the view, and OnHide then calls the
 * callback and detaches every handler through Dispose.
 */
using System;
using Mediator;
using UniRx;
using UnityEngine;


public class PetSelectionTutorial1Mediator : RuntimeMediator<PetSelectionTutorial1View>, ITutorialStepMediator
{
    protected Action OnStepComplete;
    public PetSelectionTutorial1Mediator(PetSelectionTutorial1View view) : base(view) {}

    public TutorialModel.TutorialSteps StepType => TutorialModel.TutorialSteps.PetSelectionScreen1;
    public string StepReportingName => "select_cat_pet_type";

    public void Dispose()
    {
        View.OnShow -= OnShow;
        View.OnHide -= OnHide;
        View.OnClick -= OnClick;
        OnStepComplete = null;
    }

    public void Show(Action OnStepComplete)
    {
        this.OnStepComplete = OnStepComplete;
        View.OnShow += OnShow;
        View.OnHide += OnHide;
        View.Show();
    }

    public void Hide()
    {
        
    }

    protected void OnHide()
    {
        OnStepComplete?.Invoke();
        Dispose();
    }

    protected void OnShow()
    {
        View.OnClick += OnClick;
    }
    
    private void OnClick()
    {
        View.OnClick -= OnClick;
        View.Hide();
    }
}
