/*
 * Shows the stuck tutorial the first time the local player gets stuck in gameplay and records it
 * as completed in tutorialModel. Once its models are bound, it watches the game state. Each entry
 * into gameplay resets the end-game arrow and renews the stuck subscription, and reaching the
 * result state hides the view while the step is still open. A stuck event for another user only
 * moves the arrow. One for the local user starts a five-second auto-hide and shows the step.
 */
using System;
using System.Linq;
using Assets.Scripts;
using Assets.Scripts.WebApi;
using Mediator;
using Model;
using UniRx;
using UnityEngine;


public class StuckTutorialMediator : RuntimeMediator<StuckTutorialView>,
    ITutorialStepMediator
{
    protected Action OnStepComplete;

    private TutorialModel tutorialModel;
    private MultiplayerModel multiplayerModel;
    private GameSessionModel sessionModel;
    private IDisposable stuckObserer;
    private IDisposable timeout;
    
    private SkReportingService skReportingService;

    public StuckTutorialMediator(StuckTutorialView view) : base(view)
    {
        skReportingService = SKLoaderInstaller.DiContainer.Resolve<SkReportingService>();
    }

    public TutorialModel.TutorialSteps StepType => TutorialModel.TutorialSteps.StuckConditionalTutorial;

    public string StepReportingName => "conditional_first_time_stuck";

    
    /// <summary>
    /// Every branch checks IsContidionalStepCompleted, so once completion is recorded, later stuck
    /// events and state changes leave the view alone.
    /// </summary>
    protected override void ModelsBindComplete()
    {
        sessionModel.GameState.Where(state => state == EGameState.GamePlay).Subscribe(_ =>
        {
            if (!tutorialModel.IsContidionalStepCompleted(StepType))
            {
                View.ResetEndGameArrowPosition();
            }
            
            // A new stuck subscription is made on each entry to gameplay. The previous one is
            // disposed first, so the field holds the only live one.
            stuckObserer?.Dispose();
            stuckObserer = multiplayerModel.UserStuckObserver.Subscribe(userId =>
            {
                if (!tutorialModel.IsContidionalStepCompleted(StepType))
                {
                    if (userId != sessionModel.MyUser.Value)
                    {
                        View.SetEndGameArrowPositionBotStuck();
                    }
                    else
                    {
                        // The timer is started before Show, so the view hides after five seconds
                        // even without a click. Both paths end in OnHide, which runs the
                        // completion callback.
                        timeout = Observable.ReturnUnit().Delay(TimeSpan.FromSeconds(5)).Subscribe(time => Hide());
                        
                        Show (() => tutorialModel.NotifyConditionalTutorialCompleted(StepType));
                    }
                }
            });
        });
        
        sessionModel.GameState.Where(state => state == EGameState.GameResult).Subscribe(_ =>
        {
            if (!tutorialModel.IsContidionalStepCompleted(StepType))
            {
                View.Hide();
            }
        });
    }

    protected void OnHide()
    {
        OnStepComplete?.Invoke();
        Dispose();
    }

    /// <summary>
    /// Also disposes the stuck subscription and the timer. The next entry into gameplay creates a
    /// new stuck subscription.
    /// </summary>
    public void Dispose()
    {
        View.OnShow -= OnShow;
        View.OnHide -= OnHide;
        View.OnClick -= OnClick;
        OnStepComplete = null;
        
        if (stuckObserer != null)
        {
            stuckObserer.Dispose();
        }
        
        if (timeout != null)
        {
            timeout.Dispose();
        }
    }

    protected void OnShow()
    {
        View.OnClick += OnClick;
    }

    private void OnClick()
    {
        // The step is reported as completed only on a click, not on the timed hide.
        skReportingService.TutorialStep_Completed(StepReportingName);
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
