/*
 * Fades in a tutorial window after one second and enables its controls when the fade ends; a
 * button press plays a tap sound and raises OnClick. Start hides the window and disables the
 * controls. Hide kills the stored sequence, replaces it with a 0.5s fade-out and calls the base
 * hide when that ends.
 */
using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class LobbyTutorial2View : BaseTutorialStepView
{
    [SerializeField]
    private Transform arrowTransform;
    [SerializeField]
    private CanvasGroup stepWindow;
    [SerializeField]
    private Button OnNextButton;
    [SerializeField]
    private GameObject interactives;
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
            soundHelper.PlayButtonTap();
            OnClick?.Invoke();
        });
    }

    public void SetInteractible(bool isInteractible)
    {
        interactives.SetActive(isInteractible);
        OnNextButton.interactable = isInteractible;
    }

    public override void Hide()
    {
        // Show must run before Hide, because sequence starts null; once the intro has finished,
        // killing it does nothing more.
        sequence.Kill(false);
        sequence = DOTween.Sequence();
        sequence.Append(stepWindow.DOFade(0, 0.5f)).OnComplete(() => base.Hide());
    }
    public override void Show()
    {
        gameObject.SetActive(true);
        sequence = DOTween.Sequence();
        var startY = arrowTransform.localPosition.y;
        // The 1s wait plus the 0.5s fade end at 1.5s, where the callback enables the controls and
        // calls the base show.
        sequence.PrependInterval(1f).Append(stepWindow.DOFade(1, 0.5f)).InsertCallback(1.5f, () =>
        {
            SetInteractible(true);
            base.Show();
        }).OnComplete(() =>
        {
        });
    }
}
