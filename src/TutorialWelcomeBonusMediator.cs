/*
 * Shows the welcome bonus. When the view raises OnShow, the amounts of the four boosters and the
 * coins are read from tutorialModel.WelcomeBonus.Items and passed to the view, and then the click
 * handler is added. A click hides the view, and OnHide runs the completion callback.
 */
using System;
using Assets.Scripts.Models.Common;
using Mediator;
using UniRx;
using UnityEngine;
using System.Linq;


public class TutorialWelcomeBonusMediator : RuntimeMediator<TutorialWelcomeBonusView>,
    ITutorialStepMediator
{
    protected Action OnStepComplete;

    private TutorialModel tutorialModel;
    private ItemsModel itemsModel;

    public TutorialWelcomeBonusMediator(TutorialWelcomeBonusView view) : base(view) {}

    public TutorialModel.TutorialSteps StepType => TutorialModel.TutorialSteps.WelcomeBonusTutorial;
    public string StepReportingName => "welcom_bonus";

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
        // Booster ids come from itemsModel. A null id makes its lookup match nothing, so that
        // booster shows as 0.
        var magnetId = itemsModel.GetBoosterItemId(Model.BoosterType.Magnet);
        var undoId = itemsModel.GetBoosterItemId(Model.BoosterType.Undo);
        var jockerId = itemsModel.GetBoosterItemId(Model.BoosterType.Joker);
        var hintId = itemsModel.GetBoosterItemId(Model.BoosterType.Hint);
        // If the bonus or its item list is missing, SetBonus is skipped, but the click handler is
        // still added so the step can be closed.
        if (tutorialModel != null && tutorialModel.WelcomeBonus != null && tutorialModel.WelcomeBonus.Items != null)
        {
            var items = tutorialModel.WelcomeBonus.Items;
            
            if (items != null)
            {
                var magnetValue = 0m;
                var undoValue = 0m;
                var jokerValue = 0m;
                var hintValue = 0m;
                var coinValue = 0m;

                // Each lookup takes the first item with a matching id, so any later duplicates are
                // not counted.
                var magnetItem = items.FirstOrDefault(x => magnetId != null && x.ItemId == magnetId);
                if (magnetItem != null)
                {
                    magnetValue = magnetItem.Amount;
                }

                var undoItem = items.FirstOrDefault(x => undoId != null && x.ItemId == undoId);
                if (undoItem != null)
                {
                    undoValue = undoItem.Amount;
                }

                var jockerItem = items.FirstOrDefault(x => jockerId != null && x.ItemId == jockerId);
                if (jockerItem != null)
                {
                    jokerValue = jockerItem.Amount;
                }

                var hintItem = items.FirstOrDefault(x => hintId != null && x.ItemId == hintId);
                if (hintItem != null)
                {
                    hintValue = hintItem.Amount;
                }

                // Coins are matched by a fixed item id, not by an id taken from itemsModel.
                var coinItem = items.FirstOrDefault(x => x.ItemId == "coins");
                if (coinItem != null)
                {
                    coinValue = coinItem.Amount;
                }

                // The arguments go in the order hint, undo, magnet, joker, coins, which differs
                // from the lookup order. The cast to long drops the fraction toward zero, so an
                // amount of 2.7 shows as 2.
                View.SetBonus((long) hintValue, (long) undoValue, (long) magnetValue, (long) jokerValue,
                    (long) coinValue);
            }
        }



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
