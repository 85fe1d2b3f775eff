/*
 * Shows one tutorial step, signalling completion through a callback, and can hide, dispose and
 * bind a model.
 */
using System;
using Model;

namespace Mediator
{
    public interface ITutorialStepMediator
    {
        TutorialModel.TutorialSteps StepType { get; }
        string StepReportingName { get; }
        void Show(Action OnStepComplete);
        void Hide();
        void Dispose();
        void BindModel<TModel>(TModel model) where TModel : ModelBase;
    }
}
