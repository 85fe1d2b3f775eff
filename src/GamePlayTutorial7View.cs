/*
 * Pulses the stock glow image and raises OnClick when the button is pressed. Start resolves a
 * sound helper from the static dependency container and wires the button. Show enables the button,
 * makes the glow transparent and starts the pulse loop.
 */
using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class GamePlayTutorial7View : BaseTutorialStepView
{
    [SerializeField]
    private CanvasGroup stepWindow;
    [SerializeField]
    private Button OnNextButton;
    [SerializeField]
    private Image stockGlow;
    [SerializeField]
    private Transform arrow;
    public event Action OnClick;
    private SimpleSoundHelperKS soundHelper;

    private void Start()
    {
        // Resolved in Start, so the container must be ready before this object's first frame.
        soundHelper = Assets.Scripts.SKLoaderInstaller.DiContainer.Resolve<SimpleSoundHelperKS>();
        OnNextButton.onClick.RemoveAllListeners();
        OnNextButton.onClick.AddListener(() =>
        {
            Debug.Log(this.gameObject.name + " OnNextBtn clicked");
            OnClick?.Invoke();
        });
    }

    public void SetInteractible(bool isInteractible)
    {
        OnNextButton.interactable = isInteractible;
    }

    public override void Show()
    {
        base.Show();
        SetInteractible(true);
        var color = stockGlow.color;
        stockGlow.color = new Color(color.r, color.g, color.b, 0);

        var sequence = DOTween.Sequence();
        // One cycle fades in over 0.5s and out over 0.5s; because it is symmetric, a Yoyo playing
        // every other cycle backward looks the same.
        sequence.Append(stockGlow.DOFade(1f, .5f)).Append(stockGlow.DOFade(0f, .5f)).SetLoops(-1, LoopType.Yoyo);
    }
}
