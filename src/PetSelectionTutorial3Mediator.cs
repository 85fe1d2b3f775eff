/*
 * Runs the third pet-selection step, which reports as the return to the lobby. Once the view is
 * shown, interaction is enabled and a one-shot click handler hides the view.
 */
using System;
using Mediator;
using UniRx;
using UnityEngine;


public class PetSelectionTutorial3Mediator : RuntimeMediator<PetSelectionTutorial3View>, ITutorialStepMediator
{
    protected Action OnStepComplete;
    public PetSelectionTutorial3Mediator(PetSelectionTutorial3View view) : base(view) { }

    public TutorialModel.TutorialSteps StepType => TutorialModel.TutorialSteps.PetSelectionScreen3;
    public string StepReportingName => "return_to_lobby_from_pet_selection";

    /// <summary>
    /// The callback runs before Dispose because Dispose sets OnStepComplete to null. In the reverse
    /// order the callback would be lost.
    /// </summary>
    protected void OnHide()
    {
        OnStepComplete?.Invoke();
        Dispose();
    }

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
    
    /// <summary>
    /// Goes through the view, so the completion callback still runs in OnHide once the view raises
    /// it.
    /// </summary>
    public void Hide()
    {
        View.Hide();
    }
}
