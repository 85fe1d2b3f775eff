/*
 * Makes the score-bar images pulse and turns the button's clicks, which are logged, into OnClick.
 * Show enables the button and starts an endless fade on each glow.
 */
using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class GamePlayTutorial6View : BaseTutorialStepView
{
    [SerializeField]
    private CanvasGroup stepWindow;
    [SerializeField]
    private Button OnNextButton;
    [SerializeField]
    private Image[] scoreBarGlow;
    public event Action OnClick;

    private void Start()
    {
        OnNextButton.onClick.RemoveAllListeners();
        OnNextButton.onClick.AddListener(() =>
        {
            Debug.Log(this.gameObject.name + " OnNextBtn clicked");
            OnClick?.Invoke();
        });
    }

    /// <summary>
    /// Public so the owner can block or allow the button.
    /// </summary>
    public void SetInteractible(bool isInteractible)
    {
        OnNextButton.interactable = isInteractible;
    }

    public override void Show()
    {
        base.Show();
        SetInteractible(true);
        foreach (var glow in scoreBarGlow)
        {
            // Every glow takes its RGB from the first element with alpha 0; an empty array skips
            // the loop, so index 0 is read only when it exists.
            var color = scoreBarGlow[0].color;
            glow.color = new Color(color.r, color.g, color.b, 0);
            glow.DOFade(1f, .5f).SetLoops(-1, LoopType.Yoyo);
        }
    }
}
