/*
 * Runs the second pet-selection tutorial step with the same show, click and hide cycle as the
 * first, but also makes the view interactible once it has been shown.
 */
using System;
using Mediator;
using UniRx;
using UnityEngine;


public class PetSelectionTutorial2Mediator : RuntimeMediator<PetSelectionTutorial2View>, ITutorialStepMediator
{
    protected Action OnStepComplete;
    public PetSelectionTutorial2Mediator(PetSelectionTutorial2View view) : base(view) { }

    public TutorialModel.TutorialSteps StepType => TutorialModel.TutorialSteps.PetSelectionScreen2;
    public string StepReportingName => "select_cat_avatar";
    
    protected void OnHide()
    {
        OnStepComplete?.Invoke();
        Dispose();
    }

    /// <summary>
    /// Clears all three handlers and the callback, so a later Show starts from a clean state.
    /// Removing a handler that was never added leaves a C# event unchanged.
    /// </summary>
    public void Dispose()
    {
        View.OnShow -= OnShow;
        View.OnHide -= OnHide;
        View.OnClick -= OnClick;
        OnStepComplete = null;
    }

    protected void OnShow()
    {
        View.SetInteractible(true);
        View.OnClick += OnClick;
    }
    
    private void OnClick()
    {
        View.OnClick -= OnClick;
        View.Hide();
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
        View.Hide();
    }
}
