/*
 * Plays out the end of the tutorial game by itself. Once the view is shown, it collects cards
 * through the local user, one per frame, until a collect call returns false. It then waits one
 * second and hides the view. The hide event ends the local user's game as a completed board, runs
 * the completion callback and unhooks the view handlers.
 */
using Controller;
using Mediator;
using Model;
using System;
using System.Collections.Generic;
using UniRx;
using static TutorialModel;

public class GamePlayEndGameTutorialMediator : RuntimeMediator<GamePlayEndGameTutorialView>, ITutorialStepMediator {
    protected Action OnStepComplete;
    private MultiplayerModel multiplayer;
    public List<Tuple<int, int>> InteractableCards = new List<Tuple<int, int>>();
    /// <summary>
    /// This counter is advanced before each collect, and Show resets it to 0.
    /// </summary>
    int foundationInx;

    public GamePlayEndGameTutorialMediator(GamePlayEndGameTutorialView view) : base(view) {
    }

    public TutorialSteps StepType {
        get {
            return TutorialSteps.EndGameTutorial;
        }
    }

    public string StepReportingName => "game_result_view";

    public void Dispose() {
        View.OnShow -= OnShow;
        View.OnHide -= OnHide;

        OnStepComplete = null;
    }

    public void Show(Action OnStepComplete) {
        foundationInx = 0;
        this.OnStepComplete = OnStepComplete;
        View.OnShow += OnShow;
        View.OnHide += OnHide;
        View.Show();
    }

    public void Hide() {
        View.Hide();
    }

    protected void OnHide() {
        // The game is ended before the callback runs, so the next step starts with the game
        // already finished.
        multiplayer.MyUser.EndMyGame(WinType.BoardCompleted);
        OnStepComplete?.Invoke();

        Dispose();
    }

    void CollectNextCard() {
        // The code waits one Update frame before each collect. A true result schedules the next
        // frame the same way.
        Observable.TimerFrame(1, FrameCountType.Update).Subscribe(_ => {
            foundationInx++;
            int x = 0;

            // Only the remainder is used, so the index cycles from 0 to 3. For foundationInx 1, 2,
            // 3, 4 and 5, x is 1, 2, 3, 0 and 1.
            Math.DivRem(foundationInx, 4, out x);

            var result = multiplayer.MyUser.CollectTutorialCards(x);
            if (result) {
                CollectNextCard();
            } else {
                Observable.ReturnUnit().Delay(TimeSpan.FromSeconds(1))
                    .Subscribe(time => {
                        Hide();
                    });
            }
        });
    }

    protected void OnShow() {
        CollectNextCard();
    }
}
