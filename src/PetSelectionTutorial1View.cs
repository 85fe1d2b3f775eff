/*
 * Raises OnClick when the button is pressed, and also on its own one second after Start. Start
 * makes the window transparent and disables the button. Show activates the object, enables the
 * button and calls the base show without any fade. Hide fades the window out over 0.5s before the
 * base hide.
 */
using System;
using DG.Tweening;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

public class PetSelectionTutorial1View : BaseTutorialStepView
{

    [SerializeField]
    private CanvasGroup stepWindow;
    [SerializeField]
    private Button OnNextButton;
    public event Action OnClick;
    Sequence sequence;
    private SimpleSoundHelperKS soundHelper;

    private void Start()
    {
        stepWindow.alpha = 0;
        SetInteractible(false);
        soundHelper = Assets.Scripts.SKLoaderInstaller.DiContainer.Resolve<SimpleSoundHelperKS>();
        OnNextButton.onClick.RemoveAllListeners();
        OnNextButton.onClick.AddListener(() =>
        {
           
            OnClick?.Invoke();
        });
        // Observable.Timer emits one value after one second, so OnClick fires once here whether or
        // not the button was pressed.
        Observable.Timer(TimeSpan.FromSeconds(1)).Subscribe(_ =>
        {
            OnClick?.Invoke();
        });
    }

    public void SetInteractible(bool isInteractible)
    {
        OnNextButton.interactable = isInteractible;
    }

    public override void Hide()
    {
        sequence.Kill(false);
        sequence = DOTween.Sequence();
        sequence.Append(stepWindow.DOFade(0, 0.5f)).OnComplete(() => base.Hide());
    }
    public override void Show()
    {
        gameObject.SetActive(true);
        // An empty sequence is stored so that Hide has one to kill.
        sequence = DOTween.Sequence();
        SetInteractible(true);
        base.Show();
    }
}
